/*
 * Hosts a PIPPLComponent that fills this control, and links it to the EHR host through an
 * EhrFramework built on a new CSS_Server session. The constructor builds the child control and
 * then calls AttachToEhr. That call creates the framework with this control as both its IEhrEvents
 * and its session-event sink, attaches the framework to the child, and fills HelpFile from the
 * child's assembly. Host patient and encounter Pending callbacks raise ContextChanging and answer
 * "Cancel" when a handler vetoes. Committed callbacks raise ContextChanged with the current
 * Context. Dispose closes the framework before releasing components.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using BMX;
using GalvoZa.BMXNet.EHR;
using GalvoZa.BMXNet.Model;
using GalvoZa.Xo.Components.PrenatalPickList.Forms;


namespace GARRALIN.PN.EHR.PrenatalPickList
{
    /// <summary>
    /// Exposed to COM under a fixed GUID, so the COM class identity does not change between builds.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true),
    System.Runtime.InteropServices.Guid("0a2c8481-db1a-4d80-a8e0-cebf70e6f705")]
    public class PrenatalPickListComponent : System.Windows.Forms.UserControl,
                                     CSS_Patient.ICSS_PatientEvents, CSS_Encounter.ICSS_EncounterEvents,
                                     CIA_CSS.ICSS_SessionEvents,
                                     GalvoZa.BMXNet.EHR.IEhrEvents, IEhrComponent
    {
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Created in InitializeComponent and passed to AttachToEhr as the consumer, so its
        /// assembly supplies the default help file name.
        /// </summary>
        private PIPPLComponent		hostedComponent;
        /// <summary>
        /// Help values start empty, and an empty HelpFile is what makes AttachToEhr derive a name.
        /// </summary>
        private String _helpString = "";
        private String _helpContext = "";
        private String _helpFile = "";

        /// <summary>
        /// Assigned by SetupFramework during construction; the session and context getters
        /// dereference it without a null check.
        /// </summary>
        private GalvoZa.BMXNet.EHR.EhrFramework _framework = null;

        public PrenatalPickListComponent()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Must run after InitializeComponent, because hostedComponent is null until that
            // method creates it.
            this.AttachToEhr(hostedComponent);
        }

        /// <summary>
        /// The child is docked Fill, so it tracks every resize of this control; both start at
        /// 294x318.
        /// </summary>
        private void InitializeComponent()
        {
            this.hostedComponent = new GalvoZa.Xo.Components.PrenatalPickList.Forms.PIPPLComponent();
            this.SuspendLayout();
            // 
            // hostedComponent
            // 
            this.hostedComponent.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(214)), ((System.Byte)(211)),
                ((System.Byte)(206)));
            this.hostedComponent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.hostedComponent.Location = new System.Drawing.Point(0, 0);
            this.hostedComponent.Name = "hostedComponent";
            this.hostedComponent.Size = new System.Drawing.Size(294, 318);
            this.hostedComponent.TabIndex = 0;
            // 
            // PrenatalPickListComponent
            // 	
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.hostedComponent);
            this.Name = "EhrPickListComponent";
            this.Size = new System.Drawing.Size(294, 318);
            this.ResumeLayout(false);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Closes the framework on both the Dispose and finalizer paths, before the components
            // and base are released.
            this.TeardownFramework();

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		/// <summary>
		/// Access to the local <see cref="GalvoZa.BMXNet.LocalSession">LocalSession</see>.
		/// </summary>
		public GalvoZa.BMXNet.LocalSession LocalSession
		{
			// Throws NullReferenceException if Framework is null, as do Context and RemoteSession,
			// which build on the same chain.
			get { return this.Framework.LocalSession; }
		}

		/// <summary>
		/// Access to the currecnt <see cref="GalvoZa.BMXNet.Model.Context">Context</see>.
		/// </summary>
		public GalvoZa.BMXNet.Model.Context Context
		{
			get { return this.LocalSession.Context; }
		}

		/// <summary>
		/// Access to the <see cref="GalvoZa.BMXNet.RemoteSession">RemoteSession</see>. 
		/// </summary>
		public GalvoZa.BMXNet.RemoteSession RemoteSession
		{
			get { return this.Framework.RemoteSession; }
		}

        #region IEhrInterface Members
        [System.Runtime.InteropServices.ComVisible(true)]
        public String HelpString
        {
            get { return _helpString; }
            set { _helpString = value; }
        }

        [System.Runtime.InteropServices.ComVisible(true)]
        public String HelpContext
        {
            get { return _helpContext; }
            set { _helpContext = value; }
        }

        [System.Runtime.InteropServices.ComVisible(true)]
        public String HelpFile
        {
            get { return _helpFile; }
            set { _helpFile = value; }
        }
        #endregion

        /// <summary>
        /// Each call builds a new framework and attaches it to aConsumer. A help file name is
        /// filled in only when none has been set yet, so a preset HelpFile survives.
        /// </summary>
        public virtual void AttachToEhr(
                    object aConsumer)
        {
            this.SetupFramework();

            this.Framework.AttachTo(aConsumer);

            // For example, a consumer type from an assembly named Foo gives HelpFile "Foo.chm".
            if (this.HelpFile.Length == 0)
                this.HelpFileAssemblyName(aConsumer.GetType());
        }
        
        /// <summary>
		/// Access to the local <see cref="EhrFramework">EhrFramework</see>.
		/// </summary>
		public GalvoZa.BMXNet.EHR.EhrFramework Framework
		{
			get { return _framework; }
            set { _framework = value; }
		}

		/// <summary>
		/// Create the underlying <see cref="EhrFramework">eHR Framework</see>.
		/// </summary>
		protected void SetupFramework()
		{
			// Passes this control twice, cast to each sink interface, so the framework sends both
			// EHR and session events back here.
			this.Framework = EhrFramework.On(
                new CIA_CSS.CSS_Server().Session,
                (IEhrEvents)this, (CIA_CSS.ICSS_SessionEvents)this);
		}

		/// <summary>
		/// Shutdown the underlying <see cref="EhrFramework">eHR Framework</see>.
		/// </summary>
		protected void TeardownFramework()
		{
			// The null check lets Dispose run even if SetupFramework never assigned a framework.
			if (this.Framework != null)
				this.Framework.Close();
		}


        /// <summary>
        /// When the patient context for the eHr or RPMS changes.
		/// <see cref="GalvoZa.BMXNet.Model.Context">Context</see>.
        /// </summary>
        public event System.EventHandler<ContextChangedArgs> ContextChanged;
        /// <summary>
        /// Being ask for permission to change the <see cref="GalvoZa.BMXNet.Model.Context">Context</see>.
        /// </summary>		
        public event System.EventHandler<ContextChangingArgs> ContextChanging;


        #region ICSS_Encounter Interface
        /// <summary>
        /// Cancelled encounter changes need no action here.
        /// </summary>
        void CSS_Encounter.ICSS_EncounterEvents.Canceled()
        {
        }

        /// <summary>
        /// Reports a committed visit change with the context as it is after the change. Exceptions
        /// from handlers or from reading Context are swallowed, so the host never sees a failure.
        /// </summary>
        void CSS_Encounter.ICSS_EncounterEvents.Committed()
        {
            try
            {
                if (this.ContextChanged != null)
                {
                    ContextChangedArgs aEventArgs = new ContextChangedArgs();
                    aEventArgs.IsVisitChange = true;
                    aEventArgs.AfterContext = this.Context;
                    this.ContextChanged(this, aEventArgs);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Gives the host "Cancel" to veto the visit change, and "" to allow it. Every handler
        /// receives the same args, so the Cancel value left by the last handler decides. Silent is
        /// not read. Any exception yields "", which lets the change proceed.
        /// </summary>
        String CSS_Encounter.ICSS_EncounterEvents.Pending(bool Silent)
        {
            String result = "";

            try
            {
                if (this.ContextChanging != null)
                {
                    ContextChangingArgs aEventArgs = new ContextChangingArgs();
                    aEventArgs.BeforeContext = this.Context;
                    aEventArgs.IsVisitChange = true;
                    aEventArgs.Cancel = false;
                    this.ContextChanging(this, aEventArgs);
                    if (aEventArgs.Cancel == true)
                        result = "Cancel";
                }
                else
                    result = "";
            }
            catch (Exception)
            {
                result = "";
            }

            return result;
        }
        #endregion

        #region ICSS_Patient Interface
        void CSS_Patient.ICSS_PatientEvents.Canceled()
        {
        }

        /// <summary>
        /// Same as the encounter Committed callback, but flags IsPatientChange instead of
        /// IsVisitChange.
        /// </summary>
        void CSS_Patient.ICSS_PatientEvents.Committed()
        {
            try
            {
                if (this.ContextChanged != null)
                {
                    ContextChangedArgs aEventArgs = new ContextChangedArgs();
                    aEventArgs.IsPatientChange = true;
                    aEventArgs.AfterContext = this.Context;
                    this.ContextChanged(this, aEventArgs);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Same veto rule as the encounter Pending callback: "Cancel" only when handlers leave
        /// Cancel true, and "" on no handlers or on an exception.
        /// </summary>
        String CSS_Patient.ICSS_PatientEvents.Pending(bool Silent)
        {
            String result = "";

            try
            {
                if (this.ContextChanging != null)
                {
                    ContextChangingArgs aEventArgs = new ContextChangingArgs();
                    aEventArgs.BeforeContext = this.Context;
                    aEventArgs.IsPatientChange = true;
                    aEventArgs.Cancel = false;
                    this.ContextChanging(this, aEventArgs);
                    if (aEventArgs.Cancel == true)
                        result = "Cancel";
                }
                else
                    result = "";
            }
            catch (Exception)
            {
                result = "";
            }

            return result;
        }
        #endregion

        #region Exception Handling
        /// <summary>
        /// Called whenever an exception is thrown but not otherwise handled.
        /// </summary>		
        protected virtual void UnhandledException(Exception aProblem)
        {
            // Virtual so subclasses can replace the message box; it shows the message followed by
            // the stack trace.
            MessageBox.Show(aProblem.Message + "  \n\n\n" + aProblem.StackTrace, "Exception");
        }
        #endregion

        #region Help File

        /// <summary>
        /// Help file name based on the assembly name.
        /// </summary>
        protected void HelpFileAssemblyName(System.Type aType)
        {
            System.Reflection.AssemblyName anAssemblyName;

            // GetName().Name is the simple assembly name without path or extension.
            anAssemblyName = aType.Assembly.GetName();

            this.HelpFile = anAssemblyName.Name + ".chm";
        }

        #endregion

        /// <summary>
        /// Forwards host event notifications to the framework; this throws NullReferenceException
        /// if Framework is null.
        /// </summary>
        public void EventCallback(String anEvent, String aStub)
        {
            this.Framework.IncomingEventCallback(anEvent, aStub);
        }
        /// <summary>
        /// RPC results and errors are accepted and ignored.
        /// </summary>
        public void RPCCallback(Int32 Handle, String Data)
        {
        }
        public void RPCCallbackError(Int32 Handle, Int32 ErrorCode, String ErrorText)
        {
        }

    }
}
