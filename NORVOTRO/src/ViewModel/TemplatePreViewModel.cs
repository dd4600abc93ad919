/*
 * Holds the state of a template preview dialog: the text to show, a font family, and a size driven
 * by a selector, with Close and Save reporting through CloseCallback. CloseCallback and Template
 * can be set but not read from outside, so results leave only through the callback; Save returns
 * the assigned Template and Close returns null after setting IsClosing.
 */
using System;
using System.Drawing;
using System.Windows.Input;
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Templates;

namespace NORVOTRO.ViewModel
{
	public class TemplatePreViewModel : BaseViewModel, NORVOTRO.Interface.ViewModel.ICloseCommandProvider, NORVOTRO.Interface.ViewModel.ISaveCommandProvider
	{
		private FontFamily _fontFamily;

		private float _fontSize;

		private float _fontSizeSelectorValue;

		public Action<Template> CloseCallback { private get; set; }

		public Template Template { private get; set; }

		public float FontSize
		{
			get
			{
				return _fontSize;
			}
			set
			{
				_fontSize = value;
				NotifyPropertyChanged("FontSize");
			}
		}

		public float FontSizeSelectorValue
		{
			get
			{
				return _fontSizeSelectorValue;
			}
			set
			{
				_fontSizeSelectorValue = value;
				// Going through the FontSize property keeps FontSize equal to the selector value
				// and raises its notification as well.
				FontSize = _fontSizeSelectorValue;
				NotifyPropertyChanged("FontSizeSelectorValue");
			}
		}

		public FontFamily FontFamily
		{
			get
			{
				return _fontFamily;
			}
			set
			{
				_fontFamily = value;
				NotifyPropertyChanged("FontFamily");
			}
		}

		public string TemplateText { get; set; }

		public TemplatePreViewModel()
		{
			// Routed through the selector so FontSize also starts at 12.
			FontSizeSelectorValue = 12f;
		}

		public bool IsClosing { get; private set; }

		public ICommand CloseCommand
		{
			get
			{
				return GetCommand("CloseCommand", delegate
				{
					IsClosing = true;
					Action<Template> closeCallback = CloseCallback;
					if (closeCallback != null)
					{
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
					Action<Template> closeCallback = CloseCallback;
					if (closeCallback != null)
					{
						closeCallback(Template);
					}
				}, (object _) => true);
			}
		}
	}
}
