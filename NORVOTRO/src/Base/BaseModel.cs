/*
 * Base for models that notify bindings of property changes. Subclasses call NotifyPropertyChanged
 * with a property name, and nothing is raised when no handler is subscribed.
 */
using System.ComponentModel;

namespace NORVOTRO.Base
{
    public class BaseModel: INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
