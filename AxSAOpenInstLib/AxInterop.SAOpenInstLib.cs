/*
 * Hosts an ActiveX control in Windows Forms, turns its methods into .NET calls and turns its COM
 * events into .NET events. The AxHost base creates the control from its CLSID and then calls
 * AttachInterfaces, which stores the control as the _DSAOpenInst interface in the ocx field, and
 * CreateSink, which connects an AxSAOpenInstEventMulticaster to the control's event connection
 * point. When the control fires an event, the multicaster builds the .NET arguments and calls an
 * internal Raise method on the AxSAOpenInst, which invokes its public event. Warning 1591, about
 * missing XML comments on public members, is turned off for the whole file.
 */
#pragma warning disable 1591

namespace AxSAOpenInstLib {
    
    
    /// <summary>
    /// _DSAOpenInst Events Handler
    /// </summary>
    public delegate void _DSAOpenInstEvents_OnSetColGroupTargetEventHandler(object sender, _DSAOpenInstEvents_OnSetColGroupTargetEvent e);
}

namespace AxSAOpenInstLib {
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    
    
    /// <summary>
    /// The GUID in ClsidAttribute matches the string passed to the base constructor, and AxHost
    /// uses it to create the control.
    /// </summary>
    [DesignTimeVisible(true)]
    [AxHost.ClsidAttribute("{3242bbbb-d956-4ff6-99d8-646dc14b25e5}")]
    public class AxSAOpenInst : AxHost {
        
        /// <summary>
        /// Stays null until AttachInterfaces succeeds, so every wrapper method checks it first.
        /// </summary>
        private SAOpenInstLib._DSAOpenInst ocx;
        
        private AxSAOpenInstEventMulticaster eventMulticaster;
        
        /// <summary>
        /// Set only by CreateSink and released by DetachSink; it stays null if CreateSink fails
        /// before the cookie is made.
        /// </summary>
        private AxHost.ConnectionPointCookie cookie;
        
        public AxSAOpenInst() : 
                base("3242bbbb-d956-4ff6-99d8-646dc14b25e5") {
            // Registers AboutBox so that AxHost can show the control's own about box.
            this.SetAboutBoxDelegate(new AboutBoxDelegate(AboutBox));
        }

        /// <summary>
        /// Event: OnSetColGroupTarget
        /// </summary>
        public event AxSAOpenInstLib._DSAOpenInstEvents_OnSetColGroupTargetEventHandler OnSetColGroupTarget;

        /// <summary>
        /// Event: OnConnectToHardware
        /// </summary>
        public event System.EventHandler OnConnectToHardware;
        
        /// <summary>
        /// SendCloud
        /// </summary>
        public virtual bool SendCloud(string cloudName, string collectionName) {
            // Calling before the control is created, or after the interface cast failed, throws
            // InvalidActiveXStateException naming the method instead of a NullReferenceException.
            if ((this.ocx == null)) {
                throw new AxHost.InvalidActiveXStateException("SendCloud", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            // The bool comes straight from the control and is not interpreted here.
            return this.ocx.SendCloud(cloudName, collectionName);
        }
        
        /// <summary>
        /// AddCloudPoint
        /// </summary>
        public virtual bool AddCloudPoint(double xValue, double yValue, double zValue) {
            if ((this.ocx == null)) {
                throw new AxHost.InvalidActiveXStateException("AddCloudPoint", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            // The three coordinates go to the control unchanged and in the same order.
            return this.ocx.AddCloudPoint(xValue, yValue, zValue);
        }
        
        /// <summary>
        /// AddMeasurement
        /// </summary>
        public virtual bool AddMeasurement(double xValue, double yValue, double zValue, double xUncert, double yUncert, double zUncert) {
            if ((this.ocx == null)) {
                throw new AxHost.InvalidActiveXStateException("AddMeasurement", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            // The three uncertainties follow the three coordinates in the same order as the
            // control's method takes them.
            return this.ocx.AddMeasurement(xValue, yValue, zValue, xUncert, yUncert, zUncert);
        }
        
        /// <summary>
        /// ClearCloud
        /// </summary>
        public virtual void ClearCloud() {
            if ((this.ocx == null)) {
                throw new AxHost.InvalidActiveXStateException("ClearCloud", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ClearCloud();
        }
        
        /// <summary>
        /// ClearMeasurements
        /// </summary>
        public virtual void ClearMeasurements() {
            if ((this.ocx == null)) {
                throw new AxHost.InvalidActiveXStateException("ClearMeasurements", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            // Each of the Clear methods returns nothing, so failures can only come back as
            // exceptions from the COM call.
            this.ocx.ClearMeasurements();
        }
        
        /// <summary>
        /// SendMeasurements
        /// </summary>
        public virtual bool SendMeasurements(string collectionName, string groupName, string targetName, double planarOffset, double radialOffset) {
            if ((this.ocx == null)) {
                throw new AxHost.InvalidActiveXStateException("SendMeasurements", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            // The five arguments keep their order, so the names and the two offsets must match the
            // control's parameter order.
            return this.ocx.SendMeasurements(collectionName, groupName, targetName, planarOffset, radialOffset);
        }
        
        /// <summary>
        /// PopLogonDialog
        /// </summary>
        public virtual bool PopLogonDialog() {
            if ((this.ocx == null)) {
                throw new AxHost.InvalidActiveXStateException("PopLogonDialog", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.PopLogonDialog();
        }
        
        /// <summary>
        /// IsConnected
        /// </summary>
        public virtual bool IsConnected() {
            if ((this.ocx == null)) {
                throw new AxHost.InvalidActiveXStateException("IsConnected", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.IsConnected();
        }
        
        /// <summary>
        /// AboutBox
        /// </summary>
        public virtual void AboutBox() {
            if ((this.ocx == null)) {
                throw new AxHost.InvalidActiveXStateException("AboutBox", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            // Reached through the delegate registered in the constructor, as well as by direct
            // calls.
            this.ocx.AboutBox();
        }

        /// <summary>
        /// Create EventMulticaster and connect to ConnectionPoint for SAOpenInst events.
        /// </summary>
        protected override void CreateSink() {
            // Create an instance of the EventMutlicaster object. This object will 
            // receive the events from the connection point, and pass them to 
            // appropriate delegate for handling.
            try {
                // The multicaster keeps a reference to this control, which is how COM events come
                // back to the public .NET events.
                this.eventMulticaster = new AxSAOpenInstEventMulticaster(this);

                // Create a connection point cookie. This instantiates the connection
                // point and manages its lifetime. When the cookie is disposed, 
                // the connection point will be released as well.
                this.cookie = new AxHost.ConnectionPointCookie(this.ocx, this.eventMulticaster, typeof(SAOpenInstLib._DSAOpenInstEvents));
            }
            catch (System.Exception e) {
                // Debug.Fail only acts in debug builds, so in a release build a failed connection
                // is silent and no events are raised.
                System.Diagnostics.Debug.Fail("Unable to create connection point" + e.ToString());
            }
        }
        
        /// <summary>
        /// Detach own delegates from OCX events.
        /// </summary>
        protected override void DetachSink() {
            try {
                // Disconnecting releases the connection point, so the multicaster gets no more
                // events after this.
                this.cookie.Disconnect();
            }
            catch (System.Exception e) {
                System.Diagnostics.Debug.Fail("Unable to detach event delegates from ocx" + e.ToString());
            }
        }
        
        /// <summary>
        /// Type cast the OCX to the correct type.
        /// </summary>
        protected override void AttachInterfaces() {
            try {
                // GetOcx returns the underlying COM object; if it does not implement _DSAOpenInst,
                // the cast throws and ocx stays null.
                this.ocx = ((SAOpenInstLib._DSAOpenInst)(this.GetOcx()));
            }
            catch (System.Exception e) {
                // As in CreateSink, the failure is reported only through Debug.Fail, and the
                // wrapper methods later throw InvalidActiveXStateException.
                System.Diagnostics.Debug.Fail("Unable to attach Sink Onterfaces from ocx" + e.ToString());
            }
        }
        
        /// <summary>
        /// Called only by the multicaster; with no subscribers the event is null and the call does
        /// nothing.
        /// </summary>
        internal void RaiseOnOnSetColGroupTarget(object sender, AxSAOpenInstLib._DSAOpenInstEvents_OnSetColGroupTargetEvent e) {
            if ((this.OnSetColGroupTarget != null)) {
                this.OnSetColGroupTarget(sender, e);
            }
        }
        
        /// <summary>
        /// Same pattern as RaiseOnOnSetColGroupTarget, with plain EventArgs because the COM event
        /// carries no data.
        /// </summary>
        internal void RaiseOnOnConnectToHardware(object sender, System.EventArgs e) {
            if ((this.OnConnectToHardware != null)) {
                this.OnConnectToHardware(sender, e);
            }
        }
    }
    
    /// <summary>
    /// _DSAOpenInst Events Class
    /// </summary>
    public class _DSAOpenInstEvents_OnSetColGroupTargetEvent {
        
        /// <summary>
        /// Public fields hold the three strings exactly as the control passed them, with no null or
        /// empty check.
        /// </summary>
        public string collectionName;
        
        public string groupName;
        
        public string targetName;
        
        /// <summary>
        /// Filled only from the multicaster's OnSetColGroupTarget, in the same argument order.
        /// </summary>
        public _DSAOpenInstEvents_OnSetColGroupTargetEvent(string collectionName, string groupName, string targetName) {
            this.collectionName = collectionName;
            this.groupName = groupName;
            this.targetName = targetName;
        }
    }
    
    /// <summary>
    /// Handles event sinking for AxSAOpenInst
    /// </summary>
    public class AxSAOpenInstEventMulticaster : SAOpenInstLib._DSAOpenInstEvents {
        
        /// <summary>
        /// The control that owns this sink and whose Raise methods it calls.
        /// </summary>
        private AxSAOpenInst parent;
        
        /// <summary>
        /// Constructor for AxSAOpenInstEventMulticaster
        /// </summary>
        public AxSAOpenInstEventMulticaster(AxSAOpenInst parent) {
            this.parent = parent;
        }
        
        /// <summary>
        /// onSetColGroupTarget
        /// </summary>
        /// <param name="collectionName">String</param>
        /// <param name="groupName">String</param>
        /// <param name="targetName">String</param>
        public virtual void OnSetColGroupTarget(string collectionName, string groupName, string targetName) {
            // Wraps the three COM arguments into one object so handlers get the usual
            // sender-and-args signature.
            AxSAOpenInstLib._DSAOpenInstEvents_OnSetColGroupTargetEvent e = new AxSAOpenInstLib._DSAOpenInstEvents_OnSetColGroupTargetEvent(collectionName, groupName, targetName);
            // The parent control is passed as sender, so handlers see the AxSAOpenInst rather than
            // this multicaster.
            this.parent.RaiseOnOnSetColGroupTarget(this.parent, e);
        }
        
        /// <summary>
        /// onConnectToHardware
        /// </summary>
        public virtual void OnConnectToHardware() {
            // A new EventArgs is made for each event, since this event brings no values from the
            // control.
            System.EventArgs e = new System.EventArgs();
            // As with OnSetColGroupTarget, the sender is the parent control.
            this.parent.RaiseOnOnConnectToHardware(this.parent, e);
        }
    }
}
#pragma warning restore 1591
