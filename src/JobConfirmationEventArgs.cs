using System;

namespace IntegratedVision
{
  // Carries whether the job was modified when a job confirmation is requested.
  public class JobConfirmationEventArgs : EventArgs
  {
    public bool Modified { get; set; }

    /// <summary>
    /// Modified tells handlers whether the job has unsaved changes.
    /// </summary>
    public JobConfirmationEventArgs(bool modified)
    {
      Modified = modified;
    }
  }
}
