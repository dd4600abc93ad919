/*
 * Backs a small dialog for editing template text: the TemplateText setter raises change
 * notification for binding, and both commands hand their result to CloseCallback, Close passing
 * null after setting IsClosing and Save passing the current text.
 */
using System;
using System.Windows.Input;
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;

namespace NORVOTRO.ViewModel
{
	public class SimpleTemplateViewModel : BaseViewModel, NORVOTRO.Interface.ViewModel.ICloseCommandProvider, NORVOTRO.Interface.ViewModel.ISaveCommandProvider
	{
		private string _templateText;
		public System.Action<string> CloseCallback { get; set; }

		public string TemplateText
		{
			get
			{
				return _templateText;
			}
			set
			{
				_templateText = value;
				NotifyPropertyChanged("TemplateText");
			}
		}

		public bool IsClosing { get; private set; }

		public ICommand CloseCommand
		{
			get
			{
				return GetCommand("CloseCommand", delegate
				{
					IsClosing = true;
					Action<string> closeCallback = CloseCallback;
					if (closeCallback != null)
					{
						// Null instead of text lets the callback tell a cancel from a save.
						closeCallback(null);
					}
				}, (object _) => true);
			}
		}

		public ICommand SaveCommand
		{
			get
			{
				return GetCommand("SaveCommand", delegate
				{
					Action<string> closeCallback = CloseCallback;
					if (closeCallback != null)
					{
						// Save leaves IsClosing false.
						closeCallback(TemplateText);
					}
				}, (object _) => true);
			}
		}
	}
}
