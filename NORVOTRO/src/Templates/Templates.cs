/*
 * Builds a tree of note templates from caret-separated records and produces the text a template
 * expands to. Each backed-up setter saves a field's earlier value into a TemplateBackupRec once
 * the template has a usable ID. Children and boilerplate load lazily on first read, through
 * TemplateView.ExpandTemplate and TemplateRepo. Text recursively joins the boilerplate of active
 * document and group children, wrapping each piece with TemplateView.DlgText and a
 * semicolon-separated property string. It keeps an indent level, a dialog count and a unique-ID
 * counter on TMShared, and restores the indent level and the dialog-text flag afterwards.
 * TemplateDialogEntries finds dialog entries by ID and hands out numbered field IDs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using MSC.VC.Common.Service.Message;
using MSC.VC.Common;
using NORVOTRO.Model.Repository;
using NORVOTRO.View;
using NORVOTRO.Model;
using System.Collections.Generic;
using System.Linq;
using NORVOTRO.Util;

namespace NORVOTRO.Templates
{
	/// <summary>
	/// TemplateRec
	/// </summary>
	/// <remarks>
	/// fields of TemplateRec defined here
	/// </remarks>
	[GuidAttribute("F7CA6E75-C37C-4855-9E43-A1A33FC8CA5A")]
	public class Template
	{
		/// <summary>
		/// Read only by Text, which calls its Execute when the template is a dialog group, so it
		/// must be set before Text is read on such a template.
		/// </summary>
		public TemplateView View;
		private bool _active;
		private TemplateChildren _children;
		private int _comObject;
		private bool _dialog;
		private bool _displayOnly;
		private bool _exclude;
		private bool _firstLine;
		private int _gap;
		private bool _hideDlgItems;
		private bool _indentItems;
		private bool _oneItemOnly;
		private TemplateType _realType;
		private TemplateType _templateType;
		/// <summary>
		/// Created on first use by FBkup.
		/// </summary>
		private TemplateBackupRec _bkup;
		public Template Parent { get; set; }
		public string FID { get; set; }
		/// <summary>
		/// The backed-up setters share one pattern: an unchanged value is ignored. Only the first
		/// real change on a template whose ID is neither "0" nor empty stores the previous value
		/// and its Saved flag. Later changes leave the saved value alone. Here, moving to any type
		/// but document or group also clears a non-empty file link.
		/// </summary>
		public TemplateType FRealType
		{
			get { return this._realType; }
			set 
			{
				if (this._realType != value)
				{
					if ((!FBkup.SavedRealType) && ValidID())
					{
						FBkup.BRealType = this._realType; 
						FBkup.SavedRealType = true; 
					}
					this._realType = value; 
					if ((this.FFileLink != "") && (this._realType != TemplateType.TtDoc) && (this._realType != TemplateType.TtGroup))
						this.FFileLink = ""; 
				}
			}
		}
		#region backup restore methods

		private string FPrintName
		{
			get { return this._printName;  }
			set
			{
				if (this._printName != value)
				{
					if ((!FBkup.SavedPrintName) && ValidID())
					{
						FBkup.BPrintName = this._printName; 
						FBkup.SavedPrintName = true; 
					}
					this._printName = value; 
				}
			}
		}
		public bool FActive
		{
			get { return this._active; }
			private set
			{
				if (this._active !=value)
				{
					if ((!FBkup.SavedActive) && ValidID())
					{
						FBkup.BActive = this._active; 
						FBkup.SavedActive = true; 
					}
					this._active = value; 
				}
			}
		}

		private bool FExclude
		{
			get { return this._exclude; }
			set
			{
				if (this._exclude != value)
				{
					if ((!FBkup.SavedExclude) && ValidID())
					{
						FBkup.BExclude = this._exclude; 
						FBkup.SavedExclude = true; 
					}
					this._exclude = value; 
				}
			}
		}

		private int FGap
		{
			get { return this._gap; }
			set
			{
				if (this._gap != value)
				{
					if ((!FBkup.SavedGap) && ValidID())
					{
						FBkup.BGap = this._gap; 
						FBkup.SavedGap = true; 
					}
					this._gap = value; 
				}
			}
		}

		/// <summary>
		/// Reading this property also loads the children through FItems. While they are being
		/// created, the value stored by the constructor is returned. After that it is rebuilt from
		/// each child's FActive, and the loop stops early once the combined flags equal TcBoth.
		/// </summary>
		public TemplateChildren FChildren 
		{ 
			get
			{
				if ((FItems != null) && !this.FCreatingChildren)
				{
					this._children = TemplateChildren.TcNone;
					foreach (Template child in FItems)
					{
						this._children = this._children | (child.FActive ? TemplateChildren.TcActive : TemplateChildren.TcInactive);
						if (this._children == TemplateChildren.TcBoth) break;
					}
				}
				return this._children; 
			}
			private set {
				this._children = value; 
			}
		}
		/// <summary>
		/// The getter is private; outside code can only set the flag, and IsDialog reads it.
		/// </summary>
		public bool FDialog
		{
			private get { return this._dialog; }
			set
			{
				if (this._dialog != value)
				{
					if ((!FBkup.SavedDialog) && ValidID())
					{
						FBkup.BDialog = this._dialog; 
						FBkup.SavedDialog = true; 
					}
					this._dialog = value; 
				}
			}
		}

		private bool FDisplayOnly
		{
			get { return this._displayOnly; }
			set
			{
				if (this._displayOnly != value)
				{
					if ((!FBkup.SavedDisplayOnly) && ValidID())
					{
						FBkup.BDisplayOnly = this._displayOnly; 
						FBkup.SavedDisplayOnly = true; 
					}
					this._displayOnly = value; 
				}
			}
		}

		private bool FFirstLine
		{
			get { return this._firstLine; }
			set
			{
				if (this._firstLine != value)
				{
					if ((!FBkup.SavedFirstLine) && ValidID())
					{
						FBkup.BFirstLine = this._firstLine; 
						FBkup.SavedFirstLine = true; 
					}
					this._firstLine = value; 
				}
			}
		}

		private bool FOneItemOnly
		{
			get { return this._oneItemOnly; }
			set
			{
				if (this._oneItemOnly != value)
				{
					if ((!FBkup.SavedOneItemOnly) && ValidID())
					{
						FBkup.BOneItemOnly = this._oneItemOnly; 
						FBkup.SavedOneItemOnly = true; 
					}
					this._oneItemOnly = value; 
				}
			}
		}

		private bool FHideDlgItems
		{
			get { return this._hideDlgItems; }
			set
			{
				if (this._hideDlgItems != value)
				{
					if ((!FBkup.SavedHideDlgItems) && ValidID())
					{
						FBkup.BHideDlgItems = this._hideDlgItems; 
						FBkup.SavedHideDlgItems = true; 
					}
					this._hideDlgItems = value; 
				}
			}
		}

		private bool FIndentItems
		{
			get { return this._indentItems; }
			set
			{
				if (this._indentItems != value)
				{
					if ((!FBkup.SavedIndentItems) && ValidID())
					{
						FBkup.BIndentItems = this._indentItems; 
						FBkup.SavedIndentItems = true; 
					}
					this._indentItems = value; 
				}
			}
		}

		private bool FIsReminderDialog { get; set; }
		/// <summary>
		/// Every assignment goes through AssignFileLink with force off.
		/// </summary>
		private string FFileLink
		{
			get { return this._fileLink; }
			set { AssignFileLink(value, false); }
		}
		/// <summary>
		/// This setter and AssignFileLink clear each other. Assigning an empty value to a field
		/// that is already empty does nothing, so the exchange stops after at most one round trip.
		/// </summary>
		private string FReminderDialog
		{
			get { return this._reminderDialog; }
			set
			{
				if (this._reminderDialog != value)
				{
					if ((!FBkup.SavedReminderDialog) && ValidID())
					{
						FBkup.BReminderDialog = this._reminderDialog; 
						FBkup.SavedReminderDialog = true; 
					}
					this._reminderDialog = value; 
					// ReminderDialogIEN treats a first piece of "0" the same as empty.
					FIsReminderDialog = ReminderDialogIEN() != "";
					if (FIsReminderDialog && (LinkType() != TemplateLinkType.LtNone) && (LinkType() != TemplateLinkType.LtTitle))
						this.FFileLink = ""; 
				}
			}
		}
		/// <summary>
		/// Backing data for the reminder/COM object/boiler plate backup data.  Is a state holder for many fields.
		/// </summary>
		public TemplateBackupRec FBkup { get { return this._bkup = this._bkup ?? new TemplateBackupRec(); } }
		/// <summary>
		/// Reminder dialogs, COM objects and types other than document or group give "". After a
		/// failed load the error is shown, and the loaded flag stays false, so the next read tries
		/// again and meanwhile returns the cached text, which starts empty.
		/// </summary>
		public string FBoilerplate 
		{ 
			get 
			{
				if (FIsReminderDialog || IsCOMObject)
					return "";
				if ((FRealType != TemplateType.TtDoc) && (FRealType != TemplateType.TtGroup))
					return "";
				if (! FBoilerPlateLoaded)
				{
					try
					{
						List<string> boilerPlateList = TemplateRepo.GetTemplateBoilerplate(FID);
						this._boilerplate = boilerPlateList.ToStr();
						FBoilerPlateLoaded = true;
					}
					catch (Exception ex)
					{
						MessageService.ErrorMessage(ex, "FBoilerPlate()");
					}
				}
				return this._boilerplate; 
			}
		}
		private bool FBoilerPlateLoaded { get; set; }

		/// <summary>
		/// IsCOMObject is true only for a positive number; zero or a negative value means no COM
		/// object.
		/// </summary>
		private int FCOMObject
		{
			get { return this._comObject; }
			set
			{
				if (this._comObject != value)
				{
					if ((!FBkup.SavedCOMObject) && ValidID())
					{
						FBkup.BCOMObject = this._comObject; 
						FBkup.SavedCOMObject = true; 
					}
					this._comObject = value; 
					IsCOMObject = (this._comObject > 0);
				}
			}
		}
		private bool FCreatingChildren { get; set; }

		public bool FExpanded { get; set; }
		private bool IsCOMObject { get; set; }
		/// <summary>
		/// The constructor takes the first entry whose code matches. TtNone is listed first with
		/// code "", so an empty code resolves to TtNone and is rejected; the other empty-code types
		/// can never come from data.
		/// </summary>
		readonly TemplateTypeCode[] _templateTypes = new TemplateTypeCode[]
		{
			new TemplateTypeCode(TemplateType.TtNone, ""),
			new TemplateTypeCode(TemplateType.TtMyRoot,"P"),
			new TemplateTypeCode(TemplateType.TtRoot,"R"),
			new TemplateTypeCode(TemplateType.TtTitles,"TF"),
			new TemplateTypeCode(TemplateType.TtConsults,"CF"),
			new TemplateTypeCode(TemplateType.TtProcedures,"OF"),
			new TemplateTypeCode(TemplateType.TtClass,"C"),
			new TemplateTypeCode(TemplateType.TtDoc,"T"),
			new TemplateTypeCode(TemplateType.TtGroup,"G"),
			new TemplateTypeCode(TemplateType.TtDocEx,""),
			new TemplateTypeCode(TemplateType.TtGroupEx,""),
			new TemplateTypeCode(TemplateType.TtEnd,"")
		};
		/// <summary>
		/// Only "A" (index 1) makes a template active; any other code, including "I" or an empty
		/// piece, leaves it inactive.
		/// </summary>
		readonly string[] _templateActiveCode = new string[] {"I", "A"};

		private class TemplateTypeCode
		{
			public readonly TemplateType Type;
			public readonly string Code;
			public TemplateTypeCode(TemplateType type, string code)
			{
				Type = type;
				Code = code;
			}
		}

		private string _boilerplate = "";
		private string _fileLink = "";
		private string _printName = "";
		private string _reminderDialog = "";
		#region for Text, Keywords
		private List<string> _text = new List<string>();
		#endregion
		/// <summary>
		/// FID is assigned first because every backed-up setter below checks ValidID, which reads
		/// it.
		/// </summary>
		public Template(string data)
		{
			this.FID = data.Piece("^", 1);
			string typeCode = data.Piece("^", 2);
			this.FRealType = TemplateType.TtNone;
			var typeEntry = this._templateTypes.FirstOrDefault(ttype=>ttype.Code == typeCode);
			if (typeEntry != null)
				this.FRealType = typeEntry.Type;
			// An unknown or empty type code throws before any other field is set.
			if (this.FRealType == TemplateType.TtNone)
				throw new Exception("Template has invalid Type Code of " + typeCode);
			FActive = data.Piece("^", 3) == this._templateActiveCode[1];
			FPrintName = data.Piece("^", 4);
			FExclude = data.Piece("^", 5) == "1";
			FDialog = data.Piece("^", 9) == "1";
			FDisplayOnly = data.Piece("^", 10) == "1";
			FFirstLine = data.Piece("^", 11) == "1";
			FOneItemOnly = data.Piece("^", 12) == "1";
			FHideDlgItems = data.Piece("^", 13) == "1";
			FIndentItems = data.Piece("^", 15) == "1";
			FReminderDialog = data.Piece("^", 16, 17);
			// This is set again because the setters skip unchanged values. An empty reminder
			// dialog never runs its setter, so FIsReminderDialog would otherwise not be computed.
			FIsReminderDialog = (ReminderDialogIEN() != "");
			FCOMObject = (data.Piece("^", 19)).ToIntDef(0);
			IsCOMObject = (FCOMObject > 0);
			FGap = (data.Piece("^", 6)).ToIntDef(0);

			// Piece 8 gives 1 for active children, 2 for inactive, 3 for both; anything else,
			// including text that is not a number, means none.
			switch (data.Piece("^", 8).ToIntDef(0))
			{
				case 1:
					FChildren = TemplateChildren.TcActive;
					break;
				case 2:
					FChildren = TemplateChildren.TcInactive;
					break;
				case 3:
					FChildren = TemplateChildren.TcBoth;
					break;
				default:
					FChildren = TemplateChildren.TcNone;
					break;
			}
			// Set after FChildren: a link walks the children, which are loaded only when known.
			FFileLink = data.Piece("^", 21);
		}
		/// <summary>
		/// Duplicate adds are ignored. The first call loads the existing children through FItems
		/// before checking.
		/// </summary>
		public void AddChild(Template child)
		{
			if (this.FItems.IndexOf(child) < 0)
				this.FItems.Add(child);
		}
		/// <summary>
		/// ItemBoilerplate()
		/// </summary>
		/// <returns></returns>
		/// <remarks>
		/// returns the boilerplate concatenaton of the children of this template
		/// </remarks>
		private string ItemBoilerplate()
		{
			// Only groups produce text here. Excluded children, which TemplateType maps to TtDocEx
			// or TtGroupEx, and inactive children are skipped. Each recursion into a child's
			// FullBoilerPlate can come back here for nested groups.
			string result = "";
			if (FIsReminderDialog || IsCOMObject)
				return "";
			if (FRealType == TemplateType.TtGroup)
			{
				// The separator is FGap copies of CRLF plus one more. For example, FGap 1 puts two
				// line breaks between consecutive items.
				string gapstr = "\r\n".Repeat(FGap);
				if (FIndentItems) 
					TMShared.UIndentLevel++;
				try
				{
					foreach (Template template in FItems)
					{
						if (template.FActive)
						{
							if ((template.TemplateType == TemplateType.TtDoc) || (template.TemplateType == TemplateType.TtGroup))
							{
								if (template != this.FItems[0])
									result += gapstr + "\r\n";
								string itemBoilerplate = template.FullBoilerPlate();
								string dlgProps = template.DialogProperties(this);
								result += TemplateView.DlgText(itemBoilerplate, dlgProps);
							}
						}
					}
				}
				finally
				{
					// Restoring the level in finally keeps TMShared.UIndentLevel balanced even
					// when a child throws.
					if (FIndentItems) TMShared.UIndentLevel--;
				}
			}
			return result;
		}
		/// <summary>
		/// The template's own boilerplate is wrapped with properties computed without a parent, and
		/// the children's text is appended unwrapped, because ItemBoilerplate has already wrapped
		/// each child. A CRLF is inserted only when both parts are non-empty and the own part does
		/// not already end with one.
		/// </summary>
		private string FullBoilerPlate()
		{
			string boilerPlate = FBoilerplate;
			if (FIsReminderDialog || IsCOMObject) return boilerPlate;
			string itemBoilerplate = ItemBoilerplate();
			if ((boilerPlate != "") && (itemBoilerplate != "") && (!boilerPlate.EndsWith("\r\n")))
				boilerPlate += "\r\n";
			string dlgProp = DialogProperties();
			return TemplateView.DlgText(boilerPlate, dlgProp) + itemBoilerplate;
		}

		private static string BoolChar(bool val)
		{
			return val ? "1" : "0";
		}
		#region item properties
		/// <summary>
		/// Each child ID is followed by a comma, for example "12,15,"; with no children the result
		/// is empty.
		/// </summary>
		public string ItemIENs()
		{
			string result = "";
			foreach (Template item in FItems)
				result += item.FID + ",";
			return result;
		}
		private List<Template> _items;
		private List<Template> FItems
		{
			get {
				if (this._items == null)
				{
					// The list is assigned before expansion, so a re-entrant read during
					// ExpandTemplate, such as AddChild, sees the partial list instead of starting
					// another load. If expansion fails, whatever was added is kept and the load is
					// not retried.
					this._items = new List<Template>();
					// While this is true, FChildren returns its stored value instead of counting a
					// half-built list.
					FCreatingChildren = true;
					try
					{
						TemplateView.ExpandTemplate(this);
					}
					catch (Exception ex)
					{
						MessageService.ErrorMessage(ex, "FItems()");
					}
					FCreatingChildren = false;
				}
				return this._items; 
			}
		}
		/// <summary>
		/// FLastDlgCnt and FLastUniqueID let DlgID reuse one generated ID within a single dialog
		/// pass.
		/// </summary>
		private int FLastDlgCnt { get; set; }
		private int FLastUniqueID { get; set; }
		#endregion

		/// <summary>
		/// An excluded document or group reports TtDocEx or TtGroupEx; FRealType keeps the
		/// unexcluded type.
		/// </summary>
		private TemplateType TemplateType 
		{ 
			get
			{
				_templateType = FRealType;
				if (((_templateType == TemplateType.TtDoc) || (_templateType == TemplateType.TtGroup)) && FExclude)
				{
					if (_templateType == TemplateType.TtDoc) _templateType = TemplateType.TtDocEx;
					else if (_templateType == TemplateType.TtGroup) _templateType = TemplateType.TtGroupEx;
				}
				return this._templateType; 
			} 
		}
		public List<string> Text
		{
			get 
			{
				// The list returned by the previous read is cleared here, so callers holding it
				// see it emptied.
				_text.Clear();
				if (FIsReminderDialog || IsCOMObject)
				{
					return this._text;
				}
				// The outer flag is saved so that a nested dialog group keeps the caller's indent
				// level; only the outermost dialog resets it to 0.
				bool isGettingText = TMShared.GettingDialogText;
				try
				{
					if (IsDialog())
					{
						TMShared.GettingDialogText = true;
						// Each dialog pass raises UDlgCount, which makes DlgID hand out fresh
						// negative IDs for templates without a numeric ID.
						TMShared.UDlgCount++;
						if (!isGettingText) TMShared.UIndentLevel = 0;
					}
					List<string> boilerPlate = this.FullBoilerPlate().ToList();
					// The flag is restored when boilerplate building returns, or by the catch when
					// it throws.
					if (IsDialog())
						TMShared.GettingDialogText = isGettingText;
					List<string> boilerPlateText = TemplateRepo.GetTemplateText(boilerPlate);
					if (IsDialog())
						this.View.Execute(boilerPlateText, "Template: " + FPrintName, false);
					this._text = boilerPlateText;
				}
				catch (Exception ex)
				{
					TMShared.GettingDialogText = isGettingText;
					MessageService.ErrorMessage(ex, "Text()");
				}
				return this._text;
			}
		}

		/// <summary>
		/// A numeric FID is returned as is. When it converts to 0, a negative ID is allocated once
		/// per dialog count. For example, with UDlgCount 3 and UUniqueIDNum 7, the first call makes
		/// it 8 and returns "-8", and later calls during count 3 return "-8" again.
		/// </summary>
		private string DlgID()
		{
			string result = StringExtensions.ToIntDef(FID, 0).ToString();
			if (result == "0")
			{
				if (FLastDlgCnt != TMShared.UDlgCount)
				{
					FLastDlgCnt = TMShared.UDlgCount;
					TMShared.UUniqueIDNum++;
					FLastUniqueID = TMShared.UUniqueIDNum;
				}
				result = "-" + FLastUniqueID.ToString();
			}
			return result;
		}
		/// <summary>
		/// The first piece joins four 0/1 flags and the gap digits, followed by the one-item-only
		/// ID and this template's DlgID. For example, display-only on, first-line off, no parent
		/// and ID 12 give "10100;0;12" before pieces 4 and 5 are set to the parent's DlgID and the
		/// indent level.
		/// </summary>
		private string DialogProperties(Template parent=null)
		{
			bool useHideDlgItems;
			string dlgID = "0";
			int gap = 0;
			if (parent != null)
			{
				// Items are shown unless the parent hides them and actually has boilerplate of its
				// own.
				useHideDlgItems = (!parent.FHideDlgItems) || (parent.FBoilerplate == "");
				if (parent.FOneItemOnly)
					dlgID = parent.DlgID();
				if (parent.FRealType == TemplateType.TtGroup)
					gap = parent.FGap;
			}
			else
				useHideDlgItems = true;
			bool hideDlgItemsSubItem = this.FHideDlgItems && (FBoilerplate != "");

			string result = BoolChar(this.FDisplayOnly) + BoolChar(this.FFirstLine) + BoolChar(useHideDlgItems) + BoolChar(hideDlgItemsSubItem) + gap.ToString() + ";" + dlgID + ";" + DlgID();
			if (parent != null)
				MFunctions.SetPiece(ref result, ";", parent.DlgID(), 4, 0);
			MFunctions.SetPiece(ref result, ";", TMShared.UIndentLevel.ToString(), 5, 0);
			return result;
		}
		private bool IsDialog()
		{
			return this.FDialog && (FRealType == TemplateType.TtGroup);
		}
		private string ReminderDialogIEN()
		{
			string result = FReminderDialog.Piece("^", 1);
			if (result == "0") result = "";
			return result;
		}
		/// <summary>
		/// Backups are recorded only when this is true.
		/// </summary>
		private bool ValidID()
		{
			return ((FID != "0") && (FID != ""));
		}

		/// <summary>
		/// Children receive an empty link with force set, so the push continues through every
		/// descendant even where the link is already empty, loading each level's items on the way.
		/// </summary>
		private void AssignFileLink(string value, bool force)
		{
			bool parentAssign = force;
			if (this.FFileLink != value)
			{
				if ((!FBkup.SavedFileLink) && ValidID())
				{
					FBkup.BFileLink = this.FFileLink; 
					FBkup.SavedFileLink = true; 
				}
				this._fileLink = value;
				if ((LinkType() != TemplateLinkType.LtNone) && (LinkType() != TemplateLinkType.LtTitle))
					this.FReminderDialog = "";
				// Only a change to a non-empty link pushes down; clearing the link does not,
				// unless force is set.
				if (! parentAssign) parentAssign = (this.FFileLink != "");
			}
			if (parentAssign)
			{
				foreach (Template child in this.FItems)
					child.AssignFileLink("", true);
			}
		}
		/// <summary>
		/// Folder types map straight to their link type. Otherwise the first TMShared.LinkGlobal
		/// entry found in FFileLink wins, compared ordinally. A match at position 0 does not count,
		/// and an empty link gives LtNone.
		/// </summary>
		private TemplateLinkType LinkType()
		{
			if (FRealType == TemplateType.TtTitles) return TemplateLinkType.LtTitle;
			else if (FRealType == TemplateType.TtConsults) return TemplateLinkType.LtConsult;
			else if (FRealType == TemplateType.TtProcedures) return TemplateLinkType.LtProcedure;
			else
			{
				foreach (TMShared.LtTypeCode entry in TMShared.LinkGlobal)
					if (FFileLink.IndexOf(entry.Global, StringComparison.Ordinal) > 0)
						return entry.Type;
			}
			return TemplateLinkType.LtNone;
		}
	}
	#endregion

	#region backup record
	/// <summary>
	/// Each B value is meaningful only when its Saved flag is true; Template sets the pair together
	/// on the first change of a field.
	/// </summary>
	public class TemplateBackupRec
	{
		public string BPrintName { get; set; }
		public int BGap { get; set; }
		public TemplateType BRealType { get; set; }
		public bool BActive { get; set; }
		public bool BDisplayOnly { get; set; }
		public bool BFirstLine { get; set; }
		public bool BOneItemOnly { get; set; }
		public bool BHideDlgItems { get; set; }
		public bool BHideItems { get; set; }
		public bool BIndentItems { get; set; }
		public bool BExclude { get; set; }
		public bool BDialog { get; set; }
		public long BPersonalOwner { get; set; }
		public string BBoilerPlate { get; set; }
		public string BItemIENs { get; set; }
		public string BDescription { get; set; }
		public string BReminderDialog { get; set; }
		public bool BLock { get; set; }
		public int  BCOMObject { get; set; }
		public string BCOMParam { get; set; }
		public string BFileLink { get; set; }
		public bool SavedPrintName { get; set; }
		public bool SavedGap { get; set; }
		public bool SavedRealType { get; set; }
		public bool SavedActive { get; set; }
		public bool SavedDisplayOnly { get; set; }
		public bool SavedFirstLine { get; set; }
		public bool SavedOneItemOnly { get; set; }
		public bool SavedHideDlgItems { get; set; }
		public bool SavedHideItems { get; set; }
		public bool SavedIndentItems { get; set; }
		public bool SavedExclude { get; set; }
		public bool SavedDialog { get; set; }
		public bool SavedPersonalOwner { get; set; }
		public bool SavedBoilerPlate { get; set; }
		public bool SavedItemIENs { get; set; }
		public bool SavedDescription { get; set; }
		public bool SavedReminderDialog { get; set; }
		public bool SavedLock { get; set; }
		public bool SavedCOMObject { get; set; }
		public bool SavedCOMParam { get; set; }
		public bool SavedFileLink { get; set; }

		public TemplateBackupRec()
		{
		}
	}
	#endregion
	#region TemplateDialogEntries
	public class TemplateDialogEntries : List<TemplateDialogEntry>
	{
		private List<TemplateDialogEntry> FEntries { get; set; }
		private int FNextFieldID { get; set; }
		public TemplateDialogEntries()
		{
			FEntries = new List<TemplateDialogEntry>();
		}
		/// <summary>
		/// An empty ID never matches. The search is over the list this class inherits from, where
		/// each new entry adds itself.
		/// </summary>
		public TemplateDialogEntry Find(string anID)
		{
			// Lookup uses the entries' FID with an exact, case-sensitive string comparison and
			// returns the first match.
			if (anID != "")
				return this.FirstOrDefault(entry=>entry.FID == anID);
			else
				return null;
		}
		/// <summary>
		/// An empty ID returns null without creating anything. The text is trimmed and converted to
		/// a list before a new entry is built.
		/// </summary>
		public TemplateDialogEntry GetDialogEntry(System.Windows.Forms.Control aParent, string anID, string aText)
		{
			TemplateDialogEntry result = Find(anID);
			// A new entry adds itself to this list, so a later Find with the same ID returns it.
			if ((result == null) && (anID != ""))
				result = new TemplateDialogEntry(aParent, anID, (aText.Trim()).ToList());
			return result;
		}
		public string GetNewFieldID()
		{
			string result, numim;
			int i;
			// The counter is incremented before use, so the first ID is 1, not 0; TryParse only
			// re-reads the new value into i.
			i = FNextFieldID; FNextFieldID++; int.TryParse(FNextFieldID.ToString(), out i);
			result = ""; numim = i.ToString(); int j=4;
			while(j!=0) { result += "0"; j--; }
			// The number is left-padded to five digits by prefixing four zeros and keeping the
			// last five characters. For example, 12 gives "000012", then Substring(1, 5) gives
			// "00012", so the result is "`00012".
			result = "`" + (result + numim).Substring(numim.Length - 1, 5);  // "%.4d"
			return result;
		}
	}
	#endregion
}
