// --------------------------------------------------------------------------

using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace PaintWithTransparency {
  public class TransformableImage : UserControl {

    // ----------------------------------------------------------------------
    // Member Variables
    // ----------------------------------------------------------------------

    private System.ComponentModel.Container components;
    /// <summary>
    /// Source image as assigned; it is drawn only through the rotated copy held in the next field.
    /// </summary>
    private Image _image;
    /// <summary>
    /// Cached rotated bitmap built from _image and _angle; null marks it stale, and OnPaint
    /// rebuilds it lazily on the next paint.
    /// </summary>
    private Image _imageRotated;
    private int _angle;

    // ----------------------------------------------------------------------
    // Gets and Sets
    // ----------------------------------------------------------------------

    public Image Image {
      get { return _image; }
      set {
        _image = value;
        // Any assignment, even of the same image, drops the cache, and the repaint requested below
        // rebuilds it.
        if (_imageRotated != null) _imageRotated.Dispose();
        _imageRotated = null;
        this.Invalidate();
      }
    }

    public int Angle {
      get { return _angle; }
      set {
        // Only a real change drops the cache, so setting the same angle again causes no rebuild or
        // repaint.
        if (_angle != value) {
          _angle = value;
          if (_imageRotated != null) _imageRotated.Dispose();
          _imageRotated = null;
          this.Invalidate();
        }
      }
    }

    // ----------------------------------------------------------------------

    public TransformableImage() {
      InitializeComponent();
      // Double buffering together with the skipped background painting keeps the Clear-then-Draw
      // sequence in OnPaint from flickering.
      SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
    }

    private void ReComputeImage() {
      if (Image != null) {
        // With no image the cache stays null, and OnPaint then draws nothing.
        _imageRotated = RotateImage(Image, Angle);
      }
    }

    // ------------------------------------------------------------------------

    protected override
    void Dispose( bool disposing ) {
      if( disposing ) {
        if( components != null ) {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    // ------------------------------------------------------------------------

    private void InitializeComponent() {
      // 
      // TransformableImage
      // 
      this.Name = "TransformableImage";
      this.SizeChanged += new EventHandler(OnSize);
      this.Paint += new PaintEventHandler(OnPaint);
    }

    // ----------------------------------------------------------------------

    public static Bitmap RotateImage(Image image, float angle) {
        if (image == null) { 
            throw new ArgumentNullException("image"); 
        }

        float width = (float)image.Width;
        float height = (float)image.Height;
        // Normalize the angle
        angle = angle % 360;
        if (angle < 0) {
            angle += 360;
        }

        // The image corners are rotated so their extremes give the bounding box the rotated image
        // needs.
        PointF[] points = new PointF[] {
          new PointF(0, 0), 
          new PointF(width, 0), 
          new PointF(width, height), 
          new PointF(0, height), 
        };
        System.Drawing.Drawing2D.Matrix mat = new System.Drawing.Drawing2D.Matrix();
        mat.Rotate(angle);
        mat.TransformPoints(points);
        double xMax = Double.MinValue;
        double yMax = Double.MinValue;
        double xMin = Double.MaxValue;
        double yMin = Double.MaxValue;
        foreach (PointF point in points) {
            xMax = Math.Max(xMax, point.X);
            xMin = Math.Min(xMin, point.X);
            yMax = Math.Max(yMax, point.Y);
            yMin = Math.Min(yMin, point.Y);
        }
        // Example: 100x50 rotated 90 degrees maps the corners to (0,0), (0,100), (-50,100),
        // (-50,0), giving a 50x100 bitmap; Ceiling rounds fractional extents up so no edge is cut
        // off.
        double newWidth = Math.Ceiling(xMax - xMin);
        double newHeight = Math.Ceiling(yMax - yMin);
        Bitmap newBitmap = new Bitmap((int)newWidth, (int)newHeight);
        Graphics graphics = Graphics.FromImage(newBitmap);
        // oldMid is the centre of the new bitmap; newMid places the unrotated image so its centre
        // sits there, and rotating about that centre keeps the result inside the bounds.
        PointF oldMid = new PointF((float)(newWidth / 2.0), (float)(newHeight / 2.0));
        PointF newMid = new PointF(oldMid.X - width / 2, oldMid.Y - height / 2);
        using (mat)
        using (graphics) {
            // The matrix from the bounds step is reused, so it is reset before the drawing
            // rotation is set.
            mat.Reset();
            mat.RotateAt(angle, oldMid);
            graphics.Transform = mat;
            graphics.DrawImage(image, newMid.X, newMid.Y, width, height);
        }
        return newBitmap;
    }

    // ---------------------------------------------------------------------------

    protected override
    void OnPaintBackground( PaintEventArgs pevent ) {

      // With an image present the background is left alone, because OnPaint clears with BackColor
      // itself.
      if (( _image == null )) {
        base.OnPaintBackground( pevent );
      }
    }

    // ---------------------------------------------------------------------------

    private
    void OnPaint( object sender, PaintEventArgs e ) {
        if (_imageRotated == null) {
            ReComputeImage();
        }

        if (_imageRotated != null) {
            // Centres the rotated bitmap in the control; the offset goes negative and the edges
            // are clipped when the bitmap is larger than the control.
            Point location = new Point(Width / 2 - _imageRotated.Width / 2, Height / 2 - _imageRotated.Height / 2);
            e.Graphics.Clear(BackColor);
            e.Graphics.DrawImage(_imageRotated, location);
        }
    }

    // ---------------------------------------------------------------------------

    private void OnSize(object sender, System.EventArgs e) {
        // Drops the cache so the bitmap is rebuilt on the next paint.
        if (_imageRotated != null) _imageRotated.Dispose();
        _imageRotated = null;
    }

  } // TransformableImage

} // PaintWithTransparency
