// Stand-in for the MapPoint control on this machine: the Windows Forms control the navigation
// page hosts. It holds one map (see MapPoint.cs), paints it, and raises RouteAfterCalculate when
// the map's route is calculated.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MapPoint;

namespace AxMapPoint
{
	public delegate void _IMappointCtrlEvents_RouteAfterCalculateEventHandler(object sender, _IMappointCtrlEvents_RouteAfterCalculateEvent e);

	public class _IMappointCtrlEvents_RouteAfterCalculateEvent
	{
		public Route pRoute;

		public _IMappointCtrlEvents_RouteAfterCalculateEvent(Route pRoute)
		{
			this.pRoute = pRoute;
		}
	}

	public class AxMappointControl : Control, ISupportInitialize
	{
		public AxMappointControl()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
			BackColor = Color.FromArgb(236, 232, 218);
		}

		public event _IMappointCtrlEvents_RouteAfterCalculateEventHandler RouteAfterCalculate;

		/// <summary>Kept as given; the stand-in has no saved state to restore, so null is fine.</summary>
		public AxHost.State OcxState { get; set; }

		/// <summary>The units of every distance the map gives: miles unless set otherwise.</summary>
		public GeoUnits Units { get; set; }

		public MapPoint.Map ActiveMap { get; private set; }

		public GeoPaneState PaneState { get; set; }

		public bool ItineraryVisible { get; set; }

		public MapPoint.Map NewMap(GeoMapRegion Region)
		{
			ActiveMap = new MapPoint.Map(this, Region);
			Invalidate();
			return ActiveMap;
		}

		public void CloseMap()
		{
			ActiveMap = null;
			Invalidate();
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		internal void RaiseRouteAfterCalculate(Route route)
		{
			_IMappointCtrlEvents_RouteAfterCalculateEventHandler handler = RouteAfterCalculate;
			if (handler != null)
				handler(this, new _IMappointCtrlEvents_RouteAfterCalculateEvent(route));
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			MapPoint.Map map = ActiveMap;
			if (map != null)
				map.Draw(e.Graphics, ClientSize);
			else
				e.Graphics.Clear(BackColor);
			base.OnPaint(e);
		}
	}
}
