// Stand-in for the vision library: commands (actions) that UI objects bind to, sensor states and the feature licence.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Security.Cryptography;

namespace Cognex.InSight
{
    /// <summary>Connection state of a sensor. Connected is program mode (Offline), OnlineMode is run mode.</summary>
    public enum CvsInSightState
    {
        NotConnected = 0,
        Disconnected = 0,
        Offline = 1,
        Connected = 1,
        Online = 2,
        OnlineMode = 2,
    }

    public enum CvsImageOrientation
    {
        Normal = 0,
        Rotate90Degree = 1,
        Rotate180Degree = 2,
        Rotate270Degree = 3,
    }

    /// <summary>A UI object (menu item, button) that shows and triggers a CvsAction.</summary>
    public interface ICvsActionObject
    {
        event EventHandler Activate;
        event EventHandler BeforeActivate;
        bool BindToEnabled { get; }
        bool BindToEvent { get; }
        object Tag { get; set; }
        string MenuText { get; set; }
        string ContextMenuText { get; set; }
        string ToolTipText { get; set; }
        bool CheckedStatus { get; set; }
        Image Image { get; set; }
        Size IconSize { get; }
        bool Enabled { get; set; }
        int ImageIndex { get; set; }
        bool Visible { get; set; }
        bool NewCheckedStatus { get; }
    }

    /// <summary>
    /// A command. Bound objects show its Enabled state (when they bind to it) and run it when
    /// activated (when they bind to the event). Execute runs only while Enabled and not Suppressed.
    /// </summary>
    public class CvsAction
    {
        private readonly Action execute;
        private readonly List<ICvsActionObject> bound = new List<ICvsActionObject>();
        private bool enabled = true;

        public CvsAction(Action execute)
        {
            this.execute = execute;
        }

        public event EventHandler EnabledChanged;

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled == value)
                {
                    return;
                }
                enabled = value;
                foreach (ICvsActionObject obj in bound.ToArray())
                {
                    if (obj.BindToEnabled)
                    {
                        obj.Enabled = value;
                    }
                }
                EnabledChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool Suppressed { get; set; }

        protected IEnumerable<ICvsActionObject> BoundObjects => bound.ToArray();

        public void Bind(ICvsActionObject obj)
        {
            if (obj == null || bound.Contains(obj))
            {
                return;
            }
            bound.Add(obj);
            if (obj.BindToEnabled)
            {
                obj.Enabled = Enabled;
            }
            if (obj.BindToEvent)
            {
                obj.Activate += Object_Activate;
            }
            OnBound(obj);
        }

        public void Unbind(ICvsActionObject obj)
        {
            if (bound.Remove(obj))
            {
                obj.Activate -= Object_Activate;
            }
        }

        public virtual void Execute()
        {
            if (Enabled && !Suppressed)
            {
                execute?.Invoke();
            }
        }

        protected virtual void OnBound(ICvsActionObject obj)
        {
        }

        private void Object_Activate(object sender, EventArgs e)
        {
            Execute();
        }
    }

    /// <summary>An action with an on/off state; Execute flips Activated, then runs the command.</summary>
    public class CvsActionToggle : CvsAction
    {
        private bool activated;

        public CvsActionToggle(Action execute) : base(execute)
        {
        }

        public event EventHandler ActivatedChanged;

        public bool Activated
        {
            get { return activated; }
            set
            {
                if (activated == value)
                {
                    return;
                }
                activated = value;
                foreach (ICvsActionObject obj in BoundObjects)
                {
                    if (obj.NewCheckedStatus)
                    {
                        obj.CheckedStatus = value;
                    }
                }
                ActivatedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override void Execute()
        {
            if (Enabled && !Suppressed)
            {
                Activated = !Activated;
                base.Execute();
            }
        }

        protected override void OnBound(ICvsActionObject obj)
        {
            if (obj.NewCheckedStatus)
            {
                obj.CheckedStatus = Activated;
            }
        }
    }

    /// <summary>
    /// Licensed features. The stand-in licence refuses every unlock code, so the emulator's image
    /// sending stays locked.
    /// </summary>
    public static class CvsFeatureLicense
    {
        /// <summary>A fresh random challenge for an unlock code.</summary>
        public static byte[] IssueUnlockChallenge()
        {
            var challenge = new byte[16];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(challenge);
            }
            return challenge;
        }

        /// <summary>Refuses every code.</summary>
        public static bool Unlock(byte[] code) => false;
    }
}
