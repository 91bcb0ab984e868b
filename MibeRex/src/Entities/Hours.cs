/*
 * One day's opening and closing times, with a day number and name.
 */
namespace MibeRex.Entities
{
    public class Hours
    {
        public int Day { get; set; }
        public string Name { get; set; }
        public double Open { get; set; }
        public double Close { get; set; }
    }
}
