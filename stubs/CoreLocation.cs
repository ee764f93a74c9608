// Stand-in for Apple's CoreLocation (iOS only): a location holds its coordinates.
namespace CoreLocation
{
    public class CLLocation
    {
        private readonly double latitude;
        private readonly double longitude;

        public CLLocation(double latitude, double longitude)
        {
            this.latitude = latitude;
            this.longitude = longitude;
        }

        public override string ToString() => $"<{latitude},{longitude}>";
    }
}
