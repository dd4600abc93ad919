namespace NORVOTRO.Util
{
    using System.Windows;

    /// <summary>
    /// This class is used to support a Passing Collection from the XAML
    /// to the command.The user has to pass a Binding Object of the Collection Type
    /// uisng the CommandParameter Binding.
    /// 
    /// Example :
    /// CommandParameters = “{Binding UserGridSelectedItems, Converter = {x:Static Common:Converters.BindingProxyPropertyConverter}}”>
    /// 
    ///  Issue : If a custom dependency property is used to bind the collection from XAML, it throws error as it is not the UI thread
    ///  Fix : So as general Purpose, we use contolsextended library which have Binding proxy dependency inheriting from Feezable class
    /// </summary>
    public class BindingProxy : Freezable
    {
        /// <summary>
        /// Freezable requires each subclass to supply a fresh instance of its own type, which WPF
        /// uses when cloning or freezing the proxy.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }
        #region Public variables
        /// <summary>
        /// The data property
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy),
                                        new UIPropertyMetadata(null));

        #endregion// Public variables
        #region public Properties
        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        public object Data
        {
            // Data holds whatever the binding assigns; as a Freezable the proxy can take the
            // DataContext when it sits in resources, which a plain object cannot.
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        #endregion // public Properties
    }
}
