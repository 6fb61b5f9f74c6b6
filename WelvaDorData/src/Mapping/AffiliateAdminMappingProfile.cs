/*
 * AutoMapper profile that converts between SqliteAffiliateAdmin and
 * SqliteCalendarSeasonAffiliateAdmin by copying four identifier fields. ReverseMap also registers
 * the opposite direction, so either type maps to the other.
 */
using AutoMapper;
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Mapping
{
	public class AffiliateAdminMappingProfile : Profile
	{
		public AffiliateAdminMappingProfile()
		{
			CreateMap<SqliteAffiliateAdmin, SqliteCalendarSeasonAffiliateAdmin>()
				.ForMember(destination => destination.AffiliateAdminId, option => option.MapFrom(source => source.AffiliateAdminId))
				.ForMember(destination => destination.AffiliateMemberV1Id, option => option.MapFrom(source => source.AffiliateMemberV1Id))
				.ForMember(destination => destination.AssociationFederationAffiliateId, option => option.MapFrom(source => source.AssociationFederationAffiliateId))
				.ForMember(destination => destination.CalendarSeasonId, option => option.MapFrom(source => source.CalendarSeasonId))
				.ReverseMap();
		}
	}
}
