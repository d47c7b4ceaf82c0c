/*
 * The service's look-up lists: data centres and time zones, each a name and an id.
 */
namespace BCAPI
{
	public class BCAPIDataCenter
	{
		public BCAPIDataCenter(string name, string id) { this.name = name; this.id = id; }
		public string name { get; private set; }
		public string id { get; private set; }
	}

	public class BCAPITimeZone
	{
		public BCAPITimeZone(string name, string id) { this.name = name; this.id = id; }
		public string name { get; private set; }
		public string id { get; private set; }
	}
}
