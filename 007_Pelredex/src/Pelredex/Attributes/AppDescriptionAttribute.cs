/*
 * Marks a class with an app name and a termination period; the period starts at 24 hours and only
 * accepts zero or positive values.
 */
namespace Pelredex.Attributes
{
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class AppDescriptionAttribute : System.Attribute
    {
        public readonly string Name;
        private System.TimeSpan _terminatePeriod = new System.TimeSpan(24, 0, 0);

        public AppDescriptionAttribute(string name)
        {
            this.Name = name;
        }

        public System.TimeSpan TerminatePeriod
        {
            get
            {
                return _terminatePeriod;
            }

            set
            {
                // A negative value is dropped without any error, so the previous period stays in
                // force (24 hours if it was never set).
                if (value >= System.TimeSpan.Zero)
                {
                    _terminatePeriod = value;
                }
            }
        }
    }
}
