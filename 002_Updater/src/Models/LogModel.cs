/*
 * One row of the progress log. Id identifies the row so later updates can find it, while Type and
 * Message notify the view when they change, so a row's text and severity can change in place.
 */
using Updater.Helpers;

namespace Updater.Models
{
    public enum LogType
    {
        Info,
        Warning,
        Error
    }

    public class LogModel : ObservableObject
    {
        public int Id { get; set; }

        private LogType _type;
        public LogType Type
        {
            get
            {
                return _type;
            }
            set 
            {
                // The notification fires only on an actual change, so rewriting a row with the
                // same value raises nothing.
                if(_type != value)
                {
                    _type = value;
                    OnPropertyChanged(nameof(Type));
                }
            }
        }

        private string _message;
        public string Message
        {
            get
            {
                return _message;
            }
            set 
            {
                if(_message != value)
                {
                    _message = value;
                    OnPropertyChanged(nameof(Message));
                }
            }
        }
    }
}
