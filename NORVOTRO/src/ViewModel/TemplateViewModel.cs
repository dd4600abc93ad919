/*
 * Drives the template entry dialog: TemplateID resolves a caret-delimited id and name through
 * TemplateRepo into TemplateStr, the font size selector rescales the controls under the view's
 * main panel, and PreviewCommand shows the template's text in a modal TemplatePreView. Close
 * confirms before reporting null through CloseCallback; Save reports the current Template.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Input;
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model.Repository;
using NORVOTRO.Templates;
using NORVOTRO.Util;
using NORVOTRO.View;
using MSC.VC.Common.Service.Message;

namespace NORVOTRO.ViewModel
{
	public class TemplateViewModel : BaseViewModel, NORVOTRO.Interface.ViewModel.ICloseCommandProvider, NORVOTRO.Interface.ViewModel.ISaveCommandProvider
	{
		private string _templateID;

		private bool _allButtonVisible;

		private bool _noneButtonVisible;

		private float _fontSizeSelectorValue;

		private FontFamily _fontFamily;

		public Action<Template> CloseCallback { get; set; }

		public Template Template { get; set; }

		public TemplateView TView { get; set; }

		public string TemplateStr { get; set; }

		public string TemplateID
		{
			get
			{
				return _templateID;
			}
			set
			{
				// The value carries the template id in piece 1 and its display name in piece 2,
				// split on "^".
				string id = StringExtensions.Piece(value, "^", 1);
				string name = StringExtensions.Piece(value, "^", 2);
				string info = TemplateRepo.TemplateIDInfo(id);
				// An empty lookup result means no such template: TemplateStr is cleared, the user
				// is told, and _templateID keeps its previous value.
				if (info == "")
				{
					TemplateStr = "";
					BaseViewModel.ShowMessage("Template: " + name + "  Template ID (" + id + ") does not exist!\r\n\r\nThe templates must reside in the SHARED TEMPLATES folder.\r\n\r\n    BGO IPL CARE TEMPLATE   List of TIU Termplates for IPL Care Notes\r\n    BGO IPL GOAL TEMPLATE   List of TIU Termplates for IPL Goal Notes\r\n    BGO IPL VISIT TEMPLATE   List of TIU Termplates for IPL Visit Notes", "Missing Template " + id);
				}
				else
				{
					TemplateStr = info;
					_templateID = id;
				}
			}
		}

		public bool AllButtonVisible
		{
			get
			{
				return _allButtonVisible;
			}
			set
			{
				_allButtonVisible = value;
				NotifyPropertyChanged("AllButtonVisible");
			}
		}

		public bool NoneButtonVisible
		{
			get
			{
				return _noneButtonVisible;
			}
			set
			{
				_noneButtonVisible = value;
				NotifyPropertyChanged("NoneButtonVisible");
			}
		}

		public float FontSizeSelectorValue
		{
			get
			{
				// Any value at or below 5, including the initial 0, is replaced by the main
				// panel's current font size, so the first read reflects the view.
				if (_fontSizeSelectorValue <= 5.0)
				{
					_fontSizeSelectorValue = TView.MainPanel.Font.Size;
				}
				return _fontSizeSelectorValue;
			}
			set
			{
				_fontSizeSelectorValue = value;
				if (TView != null)
				{
					// Layout is suspended so each font change below does not relayout the panel
					// separately; it is resumed without an immediate layout even when an error is
					// caught.
					TView.MainPanel.SuspendLayout();
					try
					{
						TView.MainPanel.Font = new Font(TView.MainPanel.Font.FontFamily, _fontSizeSelectorValue);
						// Breadth-first walk from the panel's first child through all its
						// descendants, giving each the panel's new font.
						Queue<Control> queue = new Queue<Control>();
						queue.Enqueue(TView.MainPanel.Controls[0]);
						while (queue.Count > 0)
						{
							Control control = queue.Dequeue();
							foreach (Control control2 in control.Controls)
							{
								queue.Enqueue(control2);
							}
							control.Font = TView.MainPanel.Font;
						}
					}
					catch (Exception e)
					{
						// The error is shown and swallowed, so layout is still resumed and the
						// notification below is still raised.
						MessageService.ErrorMessage(e, "Change Font Size Error");
					}
					TView.MainPanel.ResumeLayout(performLayout: false);
					TView.InvalidateVisual();
				}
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

		public ICommand PreviewCommand
		{
			get
			{
				return GetCommand("PreviewCommand", delegate
				{
					TemplatePreViewModel templatePreViewModel = new TemplatePreViewModel
					{
						Title = "Preview Template",
						Template = Template
					};
					TemplatePreView templatePreView = new TemplatePreView();
					using (new BusyCursor(System.Windows.Input.Cursors.Wait))
					{
						// The boilerplate list is handed by reference to the view's GetText with
						// embedded fields included, then every resulting entry is appended to
						// TemplateText with no separator.
						List<string> textList = StringExtensions.ToList(Template.FBoilerplate);
						Template.View.GetText(ref textList, includeEmbeddedFields: true);
						foreach (string TText in textList)
						{
							templatePreViewModel.TemplateText += TText;
						}
					}
					// TemplateText raises no change notification, so it is filled before the view
					// gets its context.
					templatePreView.Context = templatePreViewModel;
					templatePreViewModel.CloseCallback = delegate(Template pr)
					{
						templatePreView.Close();
					};
					// Blocks until the preview closes; its Close and Save both just close the
					// window.
					templatePreView.ShowDialog();
				}, (object _) => true);
			}
		}

		public ICommand NoneButtonCommand
		{
			get
			{
				return GetCommand("NoneButtonCommand", delegate
				{
					try
					{
						AllNoneInProcess = true;
						AllNoneInProcess = false;
					}
					catch (Exception e)
					{
						MessageService.ErrorMessage(e, "NoneButtonCommand failed");
					}
				}, (object _) => true);
			}
		}

		public bool AllNoneInProcess { get; set; }

		public ICommand AllButtonCommand
		{
			get
			{
				return GetCommand("AllButtonCommand", delegate
				{
					try
					{
						AllNoneInProcess = true;
						AllNoneInProcess = false;
					}
					catch (Exception e)
					{
						MessageService.ErrorMessage(e, "AllButtonCommand failed");
					}
				}, (object _) => true);
			}
		}

		public bool IsClosing { get; private set; }

		public ICommand CloseCommand
		{
			get
			{
				return GetCommand("CloseCommand", delegate
				{
					// Only an OK answer marks the dialog as closing and reports null; any other
					// answer leaves everything unchanged.
					if (MessageService.Ask("If you cancel the dialog now, any entered data will be discarded.  Are you certain you wish to do this?") == InteractionResult.OK)
					{
						IsClosing = true;
						Action<Template> closeCallback = CloseCallback;
						if (closeCallback != null)
						{
							closeCallback(null);
						}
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
						// Unlike Close, no confirmation is asked and IsClosing stays false.
						closeCallback(Template);
					}
				}, (object _) => true);
			}
		}
	}
}
