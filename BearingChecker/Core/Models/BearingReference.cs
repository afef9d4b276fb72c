namespace BearingChecker.Core.Models
{
    /// <summary>
    /// A reference bearing and its four fault factors, multiples of the shaft speed.
    /// </summary>
    public class BearingReference
    {
        public string ShowableName { get; set; }
        public float BPFI { get; set; }
        public float BPFO { get; set; }
        public float FTF { get; set; }
        public float BSF { get; set; }
    }
}
