using System;
using System.Web.UI.WebControls;
using System.Drawing;

namespace MultiTaskIndicator
{
   /// <summary>
   /// Event Arguments for a Multi TaskIndicator Control
   /// </summary>
   public class MultiTaskIndicatorEventArgs :EventArgs
   {
      /// <summary>
      /// Contains value for <see cref="MultiTaskIndicator.MultiTaskIndicatorEventArgs.Row"/> property
      /// </summary>
      private GridViewRow _row;
      /// <summary>
      /// Contains value for <see cref="MultiTaskIndicator.MultiTaskIndicatorEventArgs.CurrentImageURL"/> property
      /// </summary>
      private string _currentImageURL;
      /// <summary>
      /// Contains value for <see cref="MultiTaskIndicator.MultiTaskIndicatorEventArgs.CurrentLabel"/> property
      /// </summary>
      private Label _currentLabel;
      /// <summary>
      /// Contains value for <see cref="MultiTaskIndicator.MultiTaskIndicatorEventArgs.CurrentBackColor"/> property
      /// </summary>
      private Color _currentBackColor;
      /// <summary>
      /// Contains value for <see cref="MultiTaskIndicator.MultiTaskIndicatorEventArgs.UserData"/> property
      /// </summary>
      private object _userData = null;

      /// <summary>
      /// Gets or sets user data; can be used to pass values in between events
      /// </summary>
      public object UserData
      {
         get
         {
            return this._userData;
         }
         set
         {
            this._userData = value;
         }
      }

      /// <summary>
      /// Gets or sets the current background color of the row
      /// </summary>
      public Color CurrentBackColor
      {
         get { return _currentBackColor; }
         set { _currentBackColor = value; }
      }

      /// <summary>
      /// Gets or sets the current label
      /// </summary>
      public Label CurrentLabel
      {
         get { return _currentLabel; }
         set { _currentLabel = value; }
      }

      /// <summary>
      /// Gets or sets the current image url
      /// </summary>
      public string CurrentImageURL
      {
         get { return _currentImageURL; }
         set { _currentImageURL = value; }
      }

      /// <summary>
      /// Gets the row being executed
      /// </summary>
      public GridViewRow Row
      {
         get { return _row;}
         set { _row = value;}
      }

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="row">Row being executed</param>
      /// <param name="mti">Grid the row belongs to</param>
      public MultiTaskIndicatorEventArgs(GridViewRow row, MultiTaskIndicator mti)
      {
         _row = row;

         // Empty means "no override": the grid then falls back to ProcessingImageURL or
         // TaskFinishedImageURL when it builds the client script.
         _currentImageURL = "";

         // Only looked up when LabelID is set; otherwise CurrentLabel stays null and
         // GetLabelContent sends empty label text. A LabelID that matches no Label leaves null
         // here, but GetClientIDs throws for that case first.
         if(mti.LabelID != "")
            _currentLabel = (Label)row.FindControl(mti.LabelID);

         // Starts from the row's own colour, so a handler that leaves this alone sends the
         // unchanged colour back to the client.
         CurrentBackColor = row.BackColor;

         // Each args object gets a fresh placeholder; StartTask copies ExecuteTask's UserData into
         // the TaskEnded args, which is how values pass between those two events.
         this.UserData = new object();
      }
   }
}
