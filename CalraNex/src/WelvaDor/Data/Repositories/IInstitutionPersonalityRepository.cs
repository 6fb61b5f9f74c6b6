/*
 * Contract for fetching every institution personality record, implemented over HTTP by
 * InstitutionPersonalityRepository.
 */
namespace WelvaDor.Data.Repositories
{
    public interface IInstitutionPersonalityRepository
    {
        #region Methods (1) 

        // Public Methods (1) 

        public Task<IEnumerable<WelvaDor.Models.DomainModels.InstitutionPersonality>> GetPersonalities(CancellationToken ct);

        #endregion Methods 
    }
}
