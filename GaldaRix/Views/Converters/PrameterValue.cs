/*
 * Holds one value both as text and as a number, starting as an empty string and 0.
 */
namespace GaldaRix.Views.Converters
{
    public class PrameterValue
    {
        public string StringValue { get; set; }
        public double DoubleValue { get; set; }
        public PrameterValue()
        {
            this.StringValue = "";
            this.DoubleValue = 0;
        }
    }

}
