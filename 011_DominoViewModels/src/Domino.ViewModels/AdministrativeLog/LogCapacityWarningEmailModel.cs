/*
 * Values for a log capacity warning email: a name, the used percentage as a double, and the
 * capacity as an int.
 */
namespace Domino.ViewModels
{
    public class LogCapacityWarningEmailModel
    {
        public string Name { get; set; }
        public double UsedCapacityPercentage { get; set; }
        public int LogCapacity { get; set; }


    }
}
