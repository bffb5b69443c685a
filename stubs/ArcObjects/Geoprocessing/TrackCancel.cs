// A stand-in for ArcObjects, not the real library: a cancel tracker that is also a step progressor.
namespace ESRI.ArcGIS.esriSystem
{
    /// <summary>Continue() is always true (nothing here cancels); as a step progressor it keeps range, position and message.</summary>
    public class TrackCancel : ITrackCancel, IStepProgressor
    {
        public TrackCancel()
        {
            Message = string.Empty;
            StepValue = 1;
        }

        public bool Continue() { return true; }

        public int MinRange { get; set; }
        public int MaxRange { get; set; }
        public int StepValue { get; set; }
        public int Position { get; set; }
        public string Message { get; set; }

        public void Step()
        {
            Position += StepValue;
            if (MaxRange > MinRange && Position > MaxRange) Position = MaxRange;
        }

        public void Show() { }
        public void Hide() { }
    }

    public class TrackCancelClass : TrackCancel { }
}
