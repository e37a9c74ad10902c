// Stand-in for the vision library: the connection to one sensor (logon, job, program/run mode, restart, acquisition).
using System;
using System.IO;
using System.Linq;
using Cognex.InSight.Net;
using Cognex.InSight.Sensor;

namespace Cognex.InSight
{
    public class CvsJobInfo
    {
        internal CvsJobInfo(string activeJobFile)
        {
            ActiveJobFile = activeJobFile;
        }

        /// <summary>File name (without folder) of the job the sensor runs; empty for a new, unsaved job.</summary>
        public string ActiveJobFile { get; }
    }

    public class CvsInSight
    {
        private CvsSensor sensor;
        private CvsJob job;
        private string user;
        private string password;

        public event EventHandler StateChanged;

        public event EventHandler JobChanged;

        public event EventHandler ResultsChanged;

        public CvsInSightState State { get; private set; }

        /// <summary>The connected sensor; null when not connected.</summary>
        public CvsSensor Sensor => State == CvsInSightState.NotConnected ? null : sensor;

        /// <summary>The user that is logged on; null when not connected.</summary>
        public string UserName => Sensor == null ? null : user;

        /// <summary>Run mode (Online) or program mode (Offline).</summary>
        public bool SoftOnline
        {
            get { return State == CvsInSightState.Online; }
            set
            {
                CheckConnected();
                CvsInSightState newState = value ? CvsInSightState.Online : CvsInSightState.Offline;
                if (newState != State)
                {
                    SetState(newState);
                }
            }
        }

        public CvsJobInfo JobInfo
        {
            get
            {
                CheckConnected();
                return new CvsJobInfo(job?.FileName == null ? string.Empty : Path.GetFileName(job.FileName));
            }
        }

        /// <summary>The job on the sensor; null when not connected. Setting it (connected only) raises JobChanged.</summary>
        public CvsJob Job
        {
            get { return job; }
            set
            {
                CheckConnected();
                job = value ?? new CvsJob();
                JobChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Images acquired since the connection was made.</summary>
        public int ImageCount { get; private set; }

        /// <summary>
        /// Logs on to the sensor and loads the job it holds; the sensor is then in program mode
        /// (Offline). Throws CvsNetworkException when the sensor does not answer, is not on the PC's
        /// network or is in fail-safe mode, and CvsInvalidLogonException for a wrong user or password.
        /// </summary>
        public void Connect(CvsHostSensor host, string user, string password)
        {
            Disconnect();
            CvsHostSensor record = LogOn(host.MacAddress, user, password);
            this.user = user;
            this.password = password;
            sensor = new CvsSensor(this, record.MacAddress);
            job = LoadJob(record);
            ImageCount = 0;
            SetState(CvsInSightState.Offline);
            JobChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Disconnect()
        {
            if (State == CvsInSightState.NotConnected)
            {
                return;
            }
            sensor = null;
            job = null;
            SetState(CvsInSightState.NotConnected);
            JobChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Restarts the sensor: the connection drops (NotConnected) and comes back in program mode
        /// (Offline) with the same user. reloadJob reloads the job from the sensor's job file;
        /// otherwise the job in memory is kept. A sensor that no longer answers on the PC's network
        /// after the restart (new address) stays disconnected and CvsNetworkException is thrown.
        /// </summary>
        public void ResetSystem(bool reloadJob)
        {
            CheckConnected();
            string mac = sensor.MacAddress;
            SetState(CvsInSightState.NotConnected);
            CvsHostSensor record;
            try
            {
                record = LogOn(mac, user, password);
            }
            catch (CvsException)
            {
                sensor = null;
                job = null;
                JobChanged?.Invoke(this, EventArgs.Empty);
                throw;
            }
            if (reloadJob)
            {
                job = LoadJob(record);
            }
            SetState(CvsInSightState.Offline);
            if (reloadJob)
            {
                JobChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Acquires one image and runs the job on it; raises ResultsChanged.</summary>
        public void AcquireImage()
        {
            CheckConnected();
            ImageCount++;
            job.Acquire(ImageCount);
            ResultsChanged?.Invoke(this, EventArgs.Empty);
        }

        private static CvsHostSensor LogOn(string macAddress, string user, string password)
        {
            CvsHostSensor record = SensorNetwork.AllSensors.FirstOrDefault(s => SensorNetwork.SameMac(s.MacAddress, macAddress));
            if (record == null || !SensorNetwork.IsOnPcNetwork(record.IPAddress) || record.InFailSafeMode)
            {
                throw new CvsNetworkException();
            }
            if (!record.Users.Any(u => string.Equals(u.Name, user, StringComparison.OrdinalIgnoreCase) && u.Password == (password ?? string.Empty)))
            {
                throw new CvsInvalidLogonException();
            }
            return record;
        }

        private static CvsJob LoadJob(CvsHostSensor record)
        {
            if (record.JobFile == null || !File.Exists(record.JobFile))
            {
                return new CvsJob();
            }
            try
            {
                return CvsJob.Load(record.JobFile);
            }
            catch (Exception ex) when (ex is IOException || ex is System.Xml.XmlException || ex is UnauthorizedAccessException)
            {
                throw new CvsFileOperationFailedException("The job " + record.JobFile + " cannot be read: " + ex.Message);
            }
        }

        private void CheckConnected()
        {
            if (State == CvsInSightState.NotConnected)
            {
                throw new CvsNotConnectedException();
            }
        }

        private void SetState(CvsInSightState state)
        {
            State = state;
            StateChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
