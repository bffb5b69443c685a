// A stand-in for ArcObjects, not the real library: a cancel tracker that is also a step progressor.
namespace ESRI.ArcGIS.esriSystem
{
    /// <summary>Continue() is true until Cancel(); as a step progressor it keeps range, position and message.</summary>
    public class TrackCancel : ITrackCancel, IStepProgressor
    {
        private bool cancelled;

        public TrackCancel()
        {
            Message = string.Empty;
            StepValue = 1;
        }

        public bool Continue() { return !cancelled; }
        public void Cancel() { cancelled = true; }
        public void Reset() { cancelled = false; }

        public int MinRange { get; set; }
        public int MaxRange { get; set; }
        public int StepValue { get; set; }
        public int Position { get; set; }
        public string Message { get; set; }
        public bool Visible { get; private set; }

        public void Step()
        {
            Position += StepValue;
            if (MaxRange > MinRange && Position > MaxRange) Position = MaxRange;
        }

        public void Show() { Visible = true; }
        public void Hide() { Visible = false; }
    }

    public class TrackCancelClass : TrackCancel { }
}
