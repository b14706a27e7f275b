/*
 * Wraps field names in square brackets and supplies "@P" as the parameter prefix.
 */
namespace DataRabbit
{
    public class DefaultParameterFormatter : IParameterFormatter
    {
        public string FormatFiledSafely(string filed)
        {
            return string.Format("[{0}]", filed);
        }

        public string ParameterPrefix
        {
            get { return "@P"; }
        }
    }
}
