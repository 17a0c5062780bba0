// Stand-in for the MapPoint control on this machine, which cannot have the real one: the members
// the navigation page calls, on a plain spherical earth. Places come from Gazetteer.csv beside
// this assembly, distances are great-circle distances in the control's units, a route is
// straight legs between its waypoints, and the map is drawn as a plain background with the
// route and the pushpins.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using AxMapPoint;

namespace MapPoint
{
	public enum GeoUnits { geoMiles, geoKm }

	public enum GeoMapRegion { geoMapNorthAmerica, geoMapEurope }

	public enum GeoPaneState { geoPaneNearbyPlaces }

	public enum GeoDirectionAction
	{
		geoActionStart,
		geoActionArrive,
		geoActionContinue,
		geoActionContinueLeft,
		geoActionContinueRight,
		geoActionTurnLeft,
		geoActionTurnRight,
		geoActionEnterRoundaboutRight,
		geoActionEnterRoundaboutHardLeft,
		geoActionEnterRoundaboutHardRight,
		geoActionEnterRoundaboutStraight,
		geoActionStraightenRoute,
		geoActionRecalculate
	}

	public class Map
	{
		internal const double EarthRadiusKm = 6371.0088;
		private const double KmPerMile = 1.609344;
		private const double MinViewKm = 1, MaxViewKm = 40000;
		private static readonly Font LabelFont = new Font("Arial", 8f);

		internal readonly AxMappointControl Control;
		private readonly List<Pushpin> _pushpins = new List<Pushpin>();
		private Location _center;
		// Width of the ground shown across the control; ZoomIn halves it, ZoomOut doubles it.
		private double _viewKm = 5000;

		internal Map(AxMappointControl control, GeoMapRegion region)
		{
			Control = control;
			_center = region == GeoMapRegion.geoMapEurope ? new Location(this, 50, 10, "Europe") : new Location(this, 40, -100, "North America");
			ActiveRoute = new Route(this);
		}

		public bool Saved { get; set; }

		public Route ActiveRoute { get; private set; }

		/// <summary>The centre of the map; setting it moves the map there.</summary>
		public Location Location
		{
			get { return _center; }
			set { _center = value; Refresh(); }
		}

		public void ZoomIn()
		{
			_viewKm = Math.Max(MinViewKm, _viewKm / 2);
			Refresh();
		}

		public void ZoomOut()
		{
			_viewKm = Math.Min(MaxViewKm, _viewKm * 2);
			Refresh();
		}

		public Location GetLocation(double Latitude, double Longitude, double Altitude)
		{
			return new Location(this, Latitude, Longitude,
				string.Format(CultureInfo.InvariantCulture, "{0:0.00000}, {1:0.00000}", Latitude, Longitude));
		}

		public Pushpin AddPushpin(Location AtLocation, string Name)
		{
			Pushpin pushpin = new Pushpin(this, AtLocation, Name);
			lock (_pushpins)
				_pushpins.Add(pushpin);
			Refresh();
			return pushpin;
		}

		public FindResults FindResults(string InputString)
		{
			return Search(InputString);
		}

		public FindResults FindPlaceResults(string Name)
		{
			return Search(Name);
		}

		/// <summary>Great-circle distance in the control's units.</summary>
		public double Distance(Location StartLocation, Location EndLocation)
		{
			double lat1 = Radians(StartLocation.Latitude), lat2 = Radians(EndLocation.Latitude);
			double sinLat = Math.Sin((lat2 - lat1) / 2);
			double sinLon = Math.Sin(Radians(EndLocation.Longitude - StartLocation.Longitude) / 2);
			double h = sinLat * sinLat + Math.Cos(lat1) * Math.Cos(lat2) * sinLon * sinLon;
			double radius = Control.Units == GeoUnits.geoKm ? EarthRadiusKm : EarthRadiusKm / KmPerMile;
			return 2 * Math.Asin(Math.Min(1.0, Math.Sqrt(h))) * radius;
		}

		/// <summary>Puts the map as drawn on the control on the clipboard as a bitmap.</summary>
		public void CopyMap()
		{
			Size size = new Size(Math.Max(1, Control.ClientSize.Width), Math.Max(1, Control.ClientSize.Height));
			Bitmap bitmap = new Bitmap(size.Width, size.Height);
			using (Graphics g = Graphics.FromImage(bitmap))
				Draw(g, size);
			Clipboard.SetDataObject(new DataObject(DataFormats.Bitmap, bitmap), true);
		}

		internal void Refresh()
		{
			Control.Invalidate();
		}

		// Every place whose name holds all the words typed, in any case and order.
		private FindResults Search(string text)
		{
			List<Location> found = new List<Location>();
			string[] words = (text ?? "").Split(new char[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				return new FindResults(found);
			// CodeBase is where the assembly was loaded from, even when a test host shadow-copies it.
			string file = Path.Combine(Path.GetDirectoryName(new Uri(typeof(Map).Assembly.CodeBase).LocalPath), "Gazetteer.csv");
			foreach (string line in File.ReadAllLines(file))
			{
				string entry = line.Trim();
				if (entry.Length == 0 || entry[0] == '#')
					continue;
				int lonComma = entry.LastIndexOf(',');
				int latComma = lonComma > 0 ? entry.LastIndexOf(',', lonComma - 1) : -1;
				if (latComma <= 0)
					throw new FormatException(file + ": not name,latitude,longitude: " + entry);
				string name = entry.Substring(0, latComma).Trim();
				bool all = true;
				foreach (string word in words)
					all &= name.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0;
				if (all)
					found.Add(new Location(this,
						double.Parse(entry.Substring(latComma + 1, lonComma - latComma - 1), CultureInfo.InvariantCulture),
						double.Parse(entry.Substring(lonComma + 1), CultureInfo.InvariantCulture), name));
			}
			return new FindResults(found);
		}

		internal static double Radians(double degrees)
		{
			return degrees * Math.PI / 180;
		}

		// A flat view around the centre, _viewKm across the width.
		private PointF Project(Location location, Size size)
		{
			double kmPerPixel = _viewKm / Math.Max(1, size.Width);
			double lon = location.Longitude - _center.Longitude;
			lon -= 360 * Math.Floor((lon + 180) / 360);
			double x = Radians(lon) * EarthRadiusKm * Math.Cos(Radians(_center.Latitude)) / kmPerPixel;
			double y = Radians(location.Latitude - _center.Latitude) * EarthRadiusKm / kmPerPixel;
			return new PointF((float)(size.Width / 2.0 + x), (float)(size.Height / 2.0 - y));
		}

		internal void Draw(Graphics g, Size size)
		{
			g.Clear(Control.BackColor);
			g.SmoothingMode = SmoothingMode.AntiAlias;
			RectangleF bounds = new RectangleF(-50, -50, size.Width + 100, size.Height + 100);
			if (ActiveRoute.IsCalculated)
			{
				List<Location> points = ActiveRoute.Waypoints.Points;
				using (Pen pen = new Pen(Color.FromArgb(200, 30, 90, 220), 5))
					for (int i = 1; i < points.Count; i++)
					{
						PointF a = Project(points[i - 1], size), b = Project(points[i], size);
						if (Clip(ref a, ref b, bounds))
							g.DrawLine(pen, a, b);
					}
			}
			Pushpin[] pushpins;
			lock (_pushpins)
				pushpins = _pushpins.ToArray();
			foreach (Pushpin pushpin in pushpins)
			{
				PointF p = Project(pushpin.Location, size);
				if (!bounds.Contains(p))
					continue;
				if (pushpin.Highlight)
					g.FillEllipse(Brushes.Yellow, p.X - 9, p.Y - 9, 18, 18);
				g.FillEllipse(Brushes.Red, p.X - 5, p.Y - 5, 10, 10);
				g.DrawEllipse(Pens.White, p.X - 5, p.Y - 5, 10, 10);
				g.DrawString(pushpin.Name, LabelFont, Brushes.Black, p.X + 8, p.Y - 6);
			}
		}

		// Cuts the segment a-b to the rectangle (Liang-Barsky), so far ends stay drawable.
		private static bool Clip(ref PointF a, ref PointF b, RectangleF r)
		{
			double t0 = 0, t1 = 1, dx = b.X - a.X, dy = b.Y - a.Y;
			double[] p = { -dx, dx, -dy, dy };
			double[] q = { a.X - r.Left, r.Right - a.X, a.Y - r.Top, r.Bottom - a.Y };
			for (int i = 0; i < 4; i++)
			{
				if (p[i] == 0)
				{
					if (q[i] < 0)
						return false;
					continue;
				}
				double t = q[i] / p[i];
				if (p[i] < 0)
					t0 = Math.Max(t0, t);
				else
					t1 = Math.Min(t1, t);
			}
			if (t0 > t1)
				return false;
			PointF start = a;
			a = new PointF((float)(start.X + t0 * dx), (float)(start.Y + t0 * dy));
			b = new PointF((float)(start.X + t1 * dx), (float)(start.Y + t1 * dy));
			return true;
		}
	}

	public class Location
	{
		internal readonly Map Map;
		internal readonly double Latitude, Longitude;

		internal Location(Map map, double latitude, double longitude, string name)
		{
			Map = map;
			Latitude = latitude;
			Longitude = longitude;
			Name = name;
		}

		public string Name { get; private set; }

		/// <summary>The stand-in has no outlines to highlight: a found place gets a pushpin.</summary>
		public bool IsHighlightable
		{
			get { return false; }
		}

		public bool Highlight { get; set; }

		public void GoTo()
		{
			Map.Location = this;
		}
	}

	public class Pushpin
	{
		private readonly Map _map;
		private Location _location;

		internal Pushpin(Map map, Location location, string name)
		{
			_map = map;
			_location = location;
			Name = name;
		}

		public Location Location
		{
			get { return _location; }
			set { _location = value; _map.Refresh(); }
		}

		public string Name { get; set; }

		public short Symbol { get; set; }

		public bool Highlight { get; set; }

		public void GoTo()
		{
			_map.Location = _location;
		}
	}

	// A counted, enumerable list, as FindResults and Directions are.
	public class Results<T> : IEnumerable
	{
		private readonly List<T> _items;

		internal Results(List<T> items)
		{
			_items = items;
		}

		public int Count
		{
			get { return _items.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}
	}

	public class FindResults : Results<Location>
	{
		internal FindResults(List<Location> locations) : base(locations) { }
	}

	public class Route
	{
		private static readonly string[] Compass = { "north", "north-east", "east", "south-east", "south", "south-west", "west", "north-west" };
		private readonly Map _map;

		internal Route(Map map)
		{
			_map = map;
			Waypoints = new Waypoints();
			Directions = new Directions(new List<Direction>());
		}

		public Waypoints Waypoints { get; private set; }

		public Directions Directions { get; private set; }

		public bool IsCalculated { get; private set; }

		public void Clear()
		{
			Waypoints.Points.Clear();
			Directions = new Directions(new List<Direction>());
			IsCalculated = false;
			_map.Refresh();
		}

		/// <summary>
		/// Straight legs between the waypoints: a Start direction at the first, a Continue at each
		/// one between and an Arrive at the last, each with the length of the leg after it.
		/// </summary>
		public void Calculate()
		{
			List<Location> points = Waypoints.Points;
			if (points.Count < 2)
				throw new InvalidOperationException("A route needs at least two waypoints.");
			List<Direction> directions = new List<Direction>();
			for (int i = 0; i < points.Count; i++)
			{
				if (i == points.Count - 1)
				{
					directions.Add(new Direction(i + 1, GeoDirectionAction.geoActionArrive, "Arrive at " + points[i].Name, 0, points[i]));
					break;
				}
				string instruction = (i == 0 ? "Head " : "Continue ") + Heading(points[i], points[i + 1]) + " toward " + points[i + 1].Name;
				directions.Add(new Direction(i + 1, i == 0 ? GeoDirectionAction.geoActionStart : GeoDirectionAction.geoActionContinue,
					instruction, _map.Distance(points[i], points[i + 1]), points[i]));
			}
			Directions = new Directions(directions);
			IsCalculated = true;
			_map.Refresh();
			_map.Control.RaiseRouteAfterCalculate(this);
		}

		// The initial great-circle bearing, to the nearest of eight compass points.
		private static string Heading(Location from, Location to)
		{
			double lat1 = Map.Radians(from.Latitude), lat2 = Map.Radians(to.Latitude);
			double dLon = Map.Radians(to.Longitude - from.Longitude);
			double bearing = Math.Atan2(Math.Sin(dLon) * Math.Cos(lat2),
				Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon)) * 180 / Math.PI;
			return Compass[(int)Math.Round((bearing + 360) / 45) % 8];
		}
	}

	public class Waypoints
	{
		internal readonly List<Location> Points = new List<Location>();

		/// <summary>Adds a stop at a Location or at a Pushpin's location, named Name.</summary>
		public void Add(object Anchor, string Name)
		{
			Pushpin pushpin = Anchor as Pushpin;
			Location location = pushpin != null ? pushpin.Location : Anchor as Location;
			if (location == null)
				throw new ArgumentException("A waypoint is a Location or a Pushpin.", "Anchor");
			Points.Add(new Location(location.Map, location.Latitude, location.Longitude, Name));
		}
	}

	public class Directions : Results<Direction>
	{
		internal Directions(List<Direction> directions) : base(directions) { }
	}

	public class Direction
	{
		private readonly Location _point;

		internal Direction(int index, GeoDirectionAction action, string instruction, double distance, Location point)
		{
			Index = index;
			Action = action;
			Instruction = instruction;
			Distance = distance;
			_point = point;
		}

		/// <summary>Position in the route's directions, counted from 1.</summary>
		public int Index { get; private set; }

		public GeoDirectionAction Action { get; private set; }

		public string Instruction { get; private set; }

		/// <summary>Length of the leg from this direction to the next, in the control's units.</summary>
		public double Distance { get; private set; }

		public double DistanceTo(Location location)
		{
			return _point.Map.Distance(_point, location);
		}
	}
}
