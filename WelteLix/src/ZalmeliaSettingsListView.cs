using System;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Security.Permissions;
using System.Drawing.Drawing2D;

using ElvaTor;

namespace WelteLix
{
  /// <summary>
  /// Special custom ListView.
  /// Used for custom rendering of the large image list at the settings page.
  /// </summary>
  public class ZalmeliaSettingsListView : ListView
  {
    /// <summary>
    /// Set from UI cues so the focus rectangle is only drawn when the system says focus cues should
    /// be shown, e.g. after keyboard navigation.
    /// </summary>
    bool _showFocus;

    #region Public members

    /// <summary>
    /// Ctor
    /// </summary>
    public ZalmeliaSettingsListView()
    {
      // Set styles
      SetStyle(ControlStyles.SupportsTransparentBackColor, true);
      // UserPaint and AllPaintingInWmPaint hand all drawing to OnPaint; the native list view
      // drawing is bypassed.
      SetStyle(ControlStyles.UserPaint, true);
      SetStyle(ControlStyles.AllPaintingInWmPaint, true);
      SetStyle(ControlStyles.ResizeRedraw, true);

      // No highlight
      HotTracking = false;

      // No selection
      HoverSelection = false;
    }

    /// <summary>
    /// Mono's list view refuses a transparent back colour (its inner item control does not
    /// support one); there the window colour stands in.
    /// </summary>
    public override Color BackColor
    {
      get { return base.BackColor; }
      set
      {
        try { base.BackColor = value; }
        catch (ArgumentException) { base.BackColor = SystemColors.Window; }
      }
    }

    /// <summary>
    /// Invalidates the parent rect. Used when the control needs to be redrawn.
    /// </summary>
    public void InvalidateParentRect()
    {
      // Invalidating the parent area makes it repaint behind this transparent control before the
      // list repaints itself.
      if (Parent != null)
      {
        // Invalidate the rect
        Parent.Invalidate(new Rectangle(Location, Size), true);
      }
    }

    #endregion

    #region Protected members

    /// <summary>
    /// Create params.
    /// </summary>
    protected override CreateParams CreateParams
    {
      [SecurityPermission(SecurityAction.Demand, Unrestricted = true)]
      get
      {
        CreateParams cp = base.CreateParams;
        // Set WS_EX_TRANSPARENT.
        cp.ExStyle = cp.ExStyle | 0x00000020;
        return cp;
      }
    }

    /// <summary>
    /// Changing UI.
    /// </summary>
    /// <param name="e">Event arguments.</param>
    protected override void OnChangeUICues(UICuesEventArgs e)
    {
      base.OnChangeUICues(e);

      _showFocus = e.ShowFocus;
    }

    /// <summary>
    /// Paint the control.
    /// </summary>
    /// <param name="e">Paintevent arguments.</param>
    [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    protected override void OnPaint(PaintEventArgs e)
    {
      try
      {
        // Only full-height repaints are drawn; a partial clip returns without painting, which
        // relies on the parent invalidations to force a full repaint.
        if (e.ClipRectangle.Height != ClientRectangle.Height)
        {
          return;
        }

        // Fill background
        using (SolidBrush bgbrush = new SolidBrush(BackColor))
        {
          e.Graphics.FillRectangle(bgbrush, ClientRectangle);
        }

        // If in design mode, no rendering of images and text
        if (DesignMode)
        {
          return;
        }

        // Set rendering state for highest quality
        e.Graphics.CompositingQuality = CompositingQuality.HighQuality;
        e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit; ;

        // Draw text and image
        foreach (ListViewItem item in Items)
        {
          // Draw the image
          Rectangle imgRect = new Rectangle(0, 0, LargeImageList.ImageSize.Width, LargeImageList.ImageSize.Height);
          // The image is centred horizontally in the item bounds, and the text fills the remaining
          // space below it.
          imgRect.X = item.Bounds.X + (item.Bounds.Width / 2) - (imgRect.Width / 2);
          imgRect.Y = item.Bounds.Y;
          // Needs LargeImageList set and each item's ImageKey present in it; otherwise the
          // exception is caught and logged below.
          e.Graphics.DrawImage(LargeImageList.Images[item.ImageKey], imgRect);
          Rectangle textRect = item.Bounds;
          textRect.Y += imgRect.Height;
          textRect.Height -= imgRect.Height;

          // Draw the text
          StringFormat formatCenter = new StringFormat();
          formatCenter.Alignment = StringAlignment.Center;
          formatCenter.LineAlignment = StringAlignment.Center;
          using (SolidBrush fgbrush = new SolidBrush(ForeColor))
          {
            e.Graphics.DrawString(item.Text, item.Font, fgbrush, textRect, formatCenter);
          }

          // Draw focus rectangle
          if ((_showFocus) && (item.Focused) && (Focused))
          {
            // Shrinks the focus rectangle by 2 pixels per side so it sits inside the text area.
            textRect.Inflate(-2, -2);
            ControlPaint.DrawFocusRectangle(e.Graphics, textRect);
          }
        }

      }
      catch (Exception x)
      {
        // Paint errors are logged and ignored so a bad item cannot crash the dialog with a
        // repeating paint exception.
        DiagHelper.LogException(DiagSeverity.ReportIgnore, "Exception in ZalmeliaSettingsListView.OnPaint", x);
      }
    }

    /// <summary>
    /// Paint background. Nothing to do here.
    /// </summary>
    /// <param name="pevent">Paint event args.</param>
    protected override void OnPaintBackground(PaintEventArgs pevent)
    {
    }

    /// <summary>
    /// Entering the list.
    /// </summary>
    /// <param name="e">Event arguments.</param>
    protected override void OnEnter(EventArgs e)
    {
      // Invalidate parent rect
      InvalidateParentRect();

      base.OnEnter(e);
    }

    /// <summary>
    /// Leaving the list.
    /// </summary>
    /// <param name="e">Event arguments.</param>
    protected override void OnLeave(EventArgs e)
    {
      // Invalidate parent rect
      InvalidateParentRect();

      base.OnLeave(e);
    }

    /// <summary>
    /// Mouse down on item.
    /// </summary>
    /// <param name="e">Event arguments.</param>
    protected override void OnMouseDown(MouseEventArgs e)
    {
      // Invalidate parent rect
      InvalidateParentRect();

      base.OnMouseDown(e);
    }

    /// <summary>
    /// Mono paints the items in an inner control of its own and, for an owner-drawn list, asks
    /// for each item here instead of calling OnPaint: the item is drawn as OnPaint draws it.
    /// </summary>
    protected override void OnDrawItem(DrawListViewItemEventArgs e)
    {
      Size imgSize = LargeImageList.ImageSize;
      Image image = LargeImageList.Images[e.Item.ImageKey];
      if (image != null)
      {
        e.Graphics.DrawImage(image, new Rectangle(e.Bounds.X + (e.Bounds.Width - imgSize.Width) / 2, e.Bounds.Y, imgSize.Width, imgSize.Height));
      }
      Rectangle textRect = new Rectangle(e.Bounds.X, e.Bounds.Y + imgSize.Height, e.Bounds.Width, e.Bounds.Height - imgSize.Height);
      using (StringFormat formatCenter = new StringFormat() { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
      using (SolidBrush fgbrush = new SolidBrush(ForeColor))
      {
        e.Graphics.DrawString(e.Item.Text, e.Item.Font, fgbrush, textRect, formatCenter);
      }
    }

    #endregion
  }
}
