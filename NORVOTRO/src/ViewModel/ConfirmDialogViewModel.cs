/*
 * Backs a yes/no confirmation dialog: Message, ItemDesc and Comment hold the text it shows or
 * gathers, GetComment is a plain flag with change notification, and CloseCallback receives true on
 * Save or false on Close.
 */
using System;
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;

namespace NORVOTRO.ViewModel
{
    public class ConfirmDialogViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        public Action<bool> CloseCallback { get; set; }
        private string _message;
        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                NotifyPropertyChanged("Message");
            }
        }

        private string _itemDesc;
        public string ItemDesc
        {
            get { return _itemDesc; }
            set
            {
                
                _itemDesc = value;
                NotifyPropertyChanged("ItemDesc");
            }
        }

        /// <summary>
        /// Comment is not passed to CloseCallback; the caller must read it from this object after a
        /// true result.
        /// </summary>
        private string _comment;
        public string Comment
        {
            get { return _comment; }
            set
            {

                _comment = value;
                NotifyPropertyChanged("Comment");
            }
        }

        private bool _getComment;
        public bool GetComment
        {
            get { return _getComment; }
            set
            {

                _getComment = value;
                NotifyPropertyChanged("GetComment");
            }
        }

        public bool IsClosing { get; private set; }

        public System.Windows.Input.ICommand CloseCommand
        {
            get
            {
                return GetCommand("CloseCommand", _ =>
                {
                    // IsClosing is set only on Close, and before the callback runs, so it
                    // separates a dismissal from a confirmation.
                    IsClosing = true;
                    if (CloseCallback != null) CloseCallback(false);
                }, _ => true);
            }
        }

        public System.Windows.Input.ICommand SaveCommand
        {
            get
            {
                // Save is always enabled, so a confirmation needs no Comment even when GetComment
                // is true.
                return GetCommand("SaveCommand", _ =>
                {
                    if (CloseCallback != null) CloseCallback(true);
                }, _ => true);
            }
        }
    }
}
