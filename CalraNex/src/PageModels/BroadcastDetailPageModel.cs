/*
 * Holds one broadcast for the detail screen. Shell navigation passes a BroadcastItem under the
 * "broadcast" query key, and ApplyQueryAttributes copies its fields into properties that raise
 * change notifications. CloseCommand navigates back one level.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CalraNex.PageModels;

public class BroadcastDetailPageModel : INotifyPropertyChanged, IQueryAttributable
{
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// These defaults are shown when no broadcast is supplied: empty text, "Normal" priority and
    /// the time the model was constructed.
    /// </summary>
    private int _broadcastId;
    private string _title = string.Empty;
    private string _message = string.Empty;
    private string _priority = "Normal";
    private DateTime _createdDate = DateTime.Now;

    public BroadcastDetailPageModel()
    {
        CloseCommand = new Command(async () => await CloseAsync());
    }

    public int BroadcastId
    {
        get => _broadcastId;
        set
        {
            // Each property setter raises PropertyChanged only when the value actually changes, so
            // reapplying the same broadcast fires nothing.
            if (_broadcastId != value)
            {
                _broadcastId = value;
                OnPropertyChanged();
            }
        }
    }

    public string Title
    {
        get => _title;
        set
        {
            if (_title != value)
            {
                _title = value;
                OnPropertyChanged();
            }
        }
    }

    public string Message
    {
        get => _message;
        set
        {
            if (_message != value)
            {
                _message = value;
                OnPropertyChanged();
            }
        }
    }

    public string Priority
    {
        get => _priority;
        set
        {
            if (_priority != value)
            {
                _priority = value;
                OnPropertyChanged();
            }
        }
    }

    public DateTime CreatedDate
    {
        get => _createdDate;
        set
        {
            if (_createdDate != value)
            {
                _createdDate = value;
                OnPropertyChanged();
            }
        }
    }

    public ICommand CloseCommand { get; }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // A missing key, or a value that is not a BroadcastItem, leaves every property unchanged
        // and raises no error.
        if (query.ContainsKey("broadcast"))
        {
            var broadcast = query["broadcast"] as BroadcastItem;
            if (broadcast != null)
            {
                BroadcastId = broadcast.Id;
                Title = broadcast.Title;
                Message = broadcast.Message;
                Priority = broadcast.Priority;
                CreatedDate = broadcast.CreatedDate;
            }
        }
    }

    private async Task CloseAsync()
    {
        // ".." pops back to the previous page in the Shell stack.
        await Shell.Current.GoToAsync("..");
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
