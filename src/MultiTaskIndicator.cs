using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;
using System.IO;

namespace MultiTaskIndicator
{
   /// <summary>
   /// Anthem.Net GridView that can execute tasks as a sequence of client side and server side calls, respectively.
   /// This grid is designed to be used with Anthem.Net; it will not work with the standard GridView.
   /// To use this grid, add one or more TemplateFields to the Columns collection at design time. In the ItemTemplate for each
   /// field that you want to indicate progress, add an Image element; set the <see cref="MultiTaskIndicator.MultiTaskIndicator.ImageID"/>
   /// property to the ID element of the Image. In the RowDataBound event
   /// of the grid, set the ImageURL property of the image to <see cref="MultiTaskIndicator.MultiTaskIndicator.ProcessingImageURL"/>. You can
   /// use the same ProcessingImageURL for all the images, or specify a different image for each row by overriding the <see cref="MultiTaskIndicator.MultiTaskIndicatorEventArgs.CurrentImageURL"/>
   /// property in the TaskStarted event.
   /// 
   /// To specify that you want to execute a task, call <see cref="MultiTaskIndicator.MultiTaskIndicator.StartTasks"/>. 
   /// 
   /// For each row starting index 0, the task executes client side (using a Javascript method that is created for each row, sets the ImageURL property to ProcessingImageURL and 
   /// briefly sleeps, then calls StartTask again with the index of the row. StartTask calls the ExecuteTask event, executes a single task, and calls the TaskEnded event.
   /// The E to the event specify which row is currently being executed. 
   /// </summary>
   public class MultiTaskIndicator : Anthem.GridView
   {
      /// <summary>
      /// Gets or sets the ID of a Label whose content is updated. The ID must specify a control in the row(s) of the grid.
      /// </summary>
      public string LabelID
      {
         get { return _labelID; }
         set { _labelID = value; }
      }

      /// <summary>
      /// Gets or sets the ID of an Image field to update the ImageURL property of. The ID must specify a control in the row(s) of the grid.
      /// </summary>
      public string ImageID
      {
         get { return _imageID; }
         set { _imageID = value; }
      }

      /// <summary>
      /// Gets or sets the URL of an Image to be used to indicate that a task has finished.
      /// </summary>
      public string TaskFinishedImageURL
      {
         get { return _taskFinishedImageURL; }
         set { _taskFinishedImageURL = value; }
      }

      /// <summary>
      /// Gets or sets the URL of an Image to be used to indicate that a task is processing.
      /// </summary>
      public string ProcessingImageURL
      {
         get { return _processingImageURL; }
         set { _processingImageURL = value; }
      }

      /// <summary>
      /// Gets or sets the ID of a button which, when clicked, will cancel all tasks on the client.
      /// </summary>
      public string CancelButtonID
      {
         get { return _cancelButtonID; }
         set { _cancelButtonID = value; }
      }


      /// <summary>
      /// Contains value for <see cref="MultiTaskIndicator.MultiTaskIndicator.ImageID"/> property
      /// </summary>
      private string _imageID;
      /// <summary>
      /// Contains value for <see cref="MultiTaskIndicator.MultiTaskIndicator.LabelID"/> property
      /// </summary>
      private string _labelID;
      /// <summary>
      /// Contains value for <see cref="MultiTaskIndicator.MultiTaskIndicator.ProcessingImageURL"/> property
      /// </summary>
      private string _processingImageURL;
      /// <summary>
      /// Contains value for <see cref="MultiTaskIndicator.MultiTaskIndicator.TaskFinishedImageURL"/> property
      /// </summary>
      private string _taskFinishedImageURL;
      /// <summary>
      /// Contains value for <see cref="MultiTaskIndicator.MultiTaskIndicator.CancelButtonID"/> property
      /// </summary>
      private string _cancelButtonID;

      /// <summary>
      /// Constructor
      /// </summary>
      public MultiTaskIndicator()
         : base()
      {
         _taskFinishedImageURL = "";
         _processingImageURL = "";
         _labelID = "";
         _imageID = "";
         _cancelButtonID = "";
      }

      /// <summary>
      /// Initializes the control, setting RequiresControlState to ensure persistance of its data across AJAX requests
      /// </summary>
      /// <param name="e">Event Arguments</param>
      protected override void OnInit(EventArgs e)
      {
         // Control state is kept even with view state off, so the IDs and URLs survive every
         // Anthem callback.
         this.Page.RegisterRequiresControlState(this);
         base.OnInit(e);
      }

      /// <summary>
      /// Loads the page, registering Javascript the first time page loads.
      /// </summary>
      /// <param name="e">Event Arguments</param>
      protected override void OnLoad(EventArgs e)
      {
         base.OnLoad(e);

         // Only the first request writes the script block; later Anthem callbacks reuse the
         // functions already in the page.
         if (!this.Page.IsPostBack) // only needs to happen once
         {
            RegisterClientScript();
         }
      }

      /// <summary>
      /// Registers Javascript necessary to run the grid.
      /// </summary>
      private void RegisterClientScript()
      {
         // load javascript file from assembly
         Stream str = typeof(MultiTaskIndicator).Assembly.GetManifestResourceStream("MultiTaskIndicator.MultiTaskIndicator.js");
         StreamReader sr = new StreamReader(str);

         string outerHTMLSetter = "";

         // if non-IE browser, use this function to simulate IE's outerHTML function, 
         // which is used when the content of a Label is updated on the client side.
         if (!this.Page.Request.Browser.IsBrowser("IE"))
         {
            // Non-IE browsers get an outerHTML setter built on a Range fragment, because the
            // client code swaps the label by assigning outerHTML.
            outerHTMLSetter =
               @"if(HTMLElement)
										{   
											HTMLElement.prototype.__defineSetter__('outerHTML', function (sHTML) {
											   var r = this.ownerDocument.createRange();
											   r.setStartBefore(this);
											   var df = r.createContextualFragment(sHTML);
											   this.parentNode.replaceChild(df, this);
											});
										}";
         }

         this.Page.ClientScript.RegisterClientScriptBlock(GetType(), "MultiTaskIndicator",
            // include the Javascript code
            @"<script type=""text/javascript"">
                        //![CDATA[
                        " + outerHTMLSetter + sr.ReadToEnd() +
         @"
                        //]]>
                        </script>");
         sr.Dispose();
      }

      /// <summary>
      /// Renders the grid, ensuring that hidden fields used by Javascript are rendered.
      /// </summary>
      /// <param name="writer">HTML Text writer.</param>
      protected override void Render(HtmlTextWriter writer)
      {
         // The hidden cancel field is written only on the first render; it stays on the page
         // across callbacks, and Reset clears it for each new run.
         if (!this.Page.IsPostBack) // only needs to happen once
         {
            // register the hidden field; the cancel field is used to signal a cancellation of the task processing
            writer.Write(string.Format(@"<input type=""hidden"" value="""" id=""{0}_cancel"" />", ClientID));
         }

         if (CancelButtonID != "" ) // if the ID is specified, register client side action that will be invoked when the button is clciked
         {
            // CancelButtonID is searched for on the Page, not inside the grid, and must name a
            // WebControl or the cast fails.
            WebControl wc = (WebControl)Page.FindControl(CancelButtonID);
            // The click only marks the hidden field and returns false so no postback happens; the
            // client loop is expected to read the flag and stop.
            wc.Attributes.Add("onclick", string.Format("document.getElementById('{0}_cancel').value='true'; return false;", ClientID));
         }

         base.Render(writer); // render the grid
      }

      // Save and Load control state keep the settings of the grid across AJAX requests.

      /// <summary>
      /// Saves control state. Called by ASP.Net framework.
      /// </summary>
      /// <returns></returns>
      protected override object SaveControlState()
      {
         // Slot order here must match the order LoadControlState reads them back; slot 0 belongs
         // to the base grid.
         object[] obj = new object[6];
         obj[0] = base.SaveControlState();
         obj[1] = _imageID;
         obj[2] = _labelID;
         obj[3] = _processingImageURL;
         obj[4] = _taskFinishedImageURL;
         obj[5] = _cancelButtonID;

         return obj;
      }

      /// <summary>
      /// Loads control state. Called by ASP.Net framwork.
      /// </summary>
      /// <param name="savedState"></param>
      protected override void LoadControlState(object savedState)
      {
         object[] obj = (object[])savedState;

         base.LoadControlState(obj[0]);
         // ToString assumes no slot is null; the constructor's empty strings keep that true unless
         // a property is set to null.
         _imageID = obj[1].ToString();
         _labelID = obj[2].ToString();
         _processingImageURL = obj[3].ToString();
         _taskFinishedImageURL = obj[4].ToString();
         _cancelButtonID = obj[5].ToString();
      }



      /// <summary>
      /// Event delegate for the <see cref="MultiTaskIndicator.MultiTaskIndicator.TaskStarted"/> event.
      /// </summary>
      /// <param name="sender">Sender of the event.</param>
      /// <param name="e">Event arguments.</param>
      public delegate void TaskStartedEventHandler(object sender, MultiTaskIndicatorEventArgs e);

      /// <summary>
      /// Event delegate for the <see cref="MultiTaskIndicator.MultiTaskIndicator.TaskEnded"/> event.
      /// </summary>
      /// <param name="sender">Sender of the event.</param>
      /// <param name="e">Event arguments.</param>
      public delegate void TaskEndedEventHandler(object sender, MultiTaskIndicatorEventArgs e);

      /// <summary>
      /// Event delegate for the <see cref="MultiTaskIndicator.MultiTaskIndicator.ExecuteTask"/> event.
      /// </summary>
      /// <param name="sender">Sender of the event.</param>
      /// <param name="e">Event arguments.</param>
      public delegate void ExecuteTaskEventHandler(object sender, MultiTaskIndicatorEventArgs e);

      /// <summary>
      /// Event delegate for the <see cref="MultiTaskIndicator.MultiTaskIndicator.AllTasksEnded"/> event.
      /// </summary>
      /// <param name="sender">Sender of the event.</param>
      /// <param name="e">Event arguments.</param>
      public delegate void AllTasksEndedEventHandler(object sender, EventArgs e);


      /// <summary>
      /// Occurs when a task is about to be started.
      /// </summary>
      public event TaskStartedEventHandler TaskStarted;

      /// <summary>
      /// Occurs when a task has been executed.
      /// </summary>
      public event TaskEndedEventHandler TaskEnded;

      /// <summary>
      /// Occurs when a task is ready to be executed, server side.
      /// </summary>
      public event ExecuteTaskEventHandler ExecuteTask;

      /// <summary>
      /// Occurs when all tasks have been executed.
      /// </summary>
      public event AllTasksEndedEventHandler AllTasksEnded;

      /// <summary>
      /// Starts executing the tasks.
      /// </summary>
      public void StartTasks()
      {
         // Clearing the cancel flag first means an earlier cancel does not stop this new run at
         // row 0.
         Reset();
         StartNextTask(0);
      }

      /// <summary>
      /// Reset the grid.
      /// </summary>
      private void Reset()
      {
         // clear out the cancel field on the client side.
         Anthem.Manager.AddScriptForClientSideEval(
            string.Format(
            "document.getElementById('{0}_cancel').value='';",ClientID));

      }


      /// <summary>
      /// Starts the next task. Called by Anthem framework to handle marking tasks as processing
      /// and ensure the task will be finished before the next task is executed. Calls JavaScript method to
      /// mark the task as in progress, ensure the task has a chance to be executed, and to call StartTask
      /// </summary>
      /// <param name="index">Index of the task.</param>
      [Anthem.Method]
      public void StartNextTask(int index)
      {
         // Past the last row the run is over: AllTasksEnded fires once and no further client
         // script is queued, which ends the client/server loop. Zero rows raise it straight away.
         if (index >= base.Rows.Count)
         {
            if (AllTasksEnded != null)
               AllTasksEnded(this, new EventArgs());
         }
         else
         {
            GridViewRow row = base.Rows[index];

            if (row.RowType != DataControlRowType.DataRow)
               StartNextTask(index + 1);

            string imageClientID = "";
            string labelClientID = "";

            GetClientIDs(row, ref imageClientID, ref labelClientID);

            // execute before starting event
            MultiTaskIndicatorEventArgs e = new MultiTaskIndicatorEventArgs(row, this);

            if (TaskStarted != null)
               TaskStarted(this, e);

            // The 1 ms setTimeout lets the browser paint the processing image, label and colour
            // before the StartTask callback goes back to the server. The values sit inside single
            // quotes, so the label text must already be escaped by GetLabelContent.
            Anthem.Manager.AddScriptForClientSideEval(
               string.Format(
               "setTimeout(\"StartTask({0}, '{1}', '{2}', '{3}', '{4}', '{5}', '{6}')\", 1)", index, ClientID,
               imageClientID, e.CurrentImageURL == "" ? ProcessingImageURL : e.CurrentImageURL,
               labelClientID, GetLabelContent(e), ColorTranslator.ToHtml(e.CurrentBackColor)));
         }
      }

      /// <summary>
      /// Starts the specified task. Called client side; raises the ExecuteTask event,
      /// then the TaskEnded event; finally, it calls JavaScript method to indicate the task is done.
      /// </summary>
      [Anthem.Method]
      public void StartTask(int index)
      {
         // The index comes from the client, so it must still match the Rows of this request; a
         // rebind between callbacks would point it at a different row.
         GridViewRow row = Rows[index];
         MultiTaskIndicatorEventArgs e = new MultiTaskIndicatorEventArgs(row, this);

         if (ExecuteTask != null)
         {
            // start the event
            ExecuteTask(this, e);
         }

         // finish up the task

         string imageClientID = "";
         string labelClientID = "";

         GetClientIDs(row, ref imageClientID, ref labelClientID);

         // A second args object, so TaskEnded starts from the row's state and an empty image URL,
         // not from whatever ExecuteTask changed; only UserData is carried across.
         MultiTaskIndicatorEventArgs e1 = new MultiTaskIndicatorEventArgs(row, this);
         if (TaskEnded != null)
         {
            // UserData is copied only when TaskEnded has handlers, since nothing else reads e1's
            // UserData.
            e1.UserData = e.UserData;

            TaskEnded(this, e1);
         }

         // The client TaskFinished shows the finished image and is expected to start the next row;
         // the server never loops here itself.
         Anthem.Manager.AddScriptForClientSideEval(
                  string.Format(
                  "setTimeout(\"TaskFinished({0}, '{1}', '{2}', '{3}', '{4}', '{5}', '{6}');\", 1);", index, ClientID, 
                  imageClientID, e1.CurrentImageURL == "" ? TaskFinishedImageURL : e1.CurrentImageURL,
                  labelClientID, GetLabelContent(e1), ColorTranslator.ToHtml(e1.CurrentBackColor)));
      }

      /// <summary>
      /// Gets the rendered content of the current label, encoded as a string value without its enclosing quotes.
      /// </summary>
      /// <param name="e">Event arguments for the current row.</param>
      /// <returns></returns>
      private string GetLabelContent(MultiTaskIndicatorEventArgs e)
      {
         if (e.CurrentLabel != null)
         {
            // The label is rendered to a string so its whole outer HTML can replace the element on
            // the client, which is why the non-IE outerHTML setter exists.
            HtmlTextWriter hwTemp = new HtmlTextWriter(new StringWriter());
            e.CurrentLabel.RenderControl(hwTemp);
   
            StringBuilder sb = new StringBuilder();
            Anthem.Manager.WriteValue(sb, HttpUtility.JavaScriptStringEncode(hwTemp.InnerWriter.ToString()));
            // The markup is first encoded for the single quotes of the StartTask/TaskFinished call,
            // then Anthem.Manager.WriteValue writes that as a quoted literal for the double quotes of
            // the setTimeout around it; cutting the first and last character drops those quotes.
            // For a label rendering as <span>Hi</span> the result is the span markup, escaped twice.
            return sb.ToString().Substring(1, sb.Length - 2);
         }
         else
            return "";
      }

      /// <summary>
      /// Gets the client IDs of the control
      /// </summary>
      /// <param name="row">Row</param>
      /// <param name="imageClientID">Image client id</param>
      /// <param name="labelClientID">Label client id</param>
      private void GetClientIDs(GridViewRow row, ref string imageClientID, ref string labelClientID)
      {
         // An empty ImageID leaves imageClientID empty; a set but unknown ID throws rather than
         // send script aimed at a missing element.
         if (ImageID != "")
         {
            if (row.FindControl(ImageID) == null)
               throw new Exception("The ImageID property has an invalid value. Make sure the image control exists.");
            else
               imageClientID = ((System.Web.UI.WebControls.Image)row.FindControl(ImageID)).ClientID;
         }

         if (LabelID != "")
         {
            if (row.FindControl(LabelID) == null)
               throw new Exception("The LabelID property has an invalid value. Make sure the label control exists.");
            else
               labelClientID = ((Label)row.FindControl(LabelID)).ClientID;
         }
      }
   }
}
