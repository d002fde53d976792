<%@ Page Language="C#" %>
<%@ Register Assembly="MultiTaskIndicator" Namespace="MultiTaskIndicator" TagPrefix="mti" %>
<%@ Import Namespace="System.Drawing" %>
<script runat="server">
   // Example page: the grid counts, row after row, the primes up to each number of the query string items.

   protected void Page_Load(object sender, EventArgs e)
   {
      // Wired here, since the page parser names the grid's nested delegate types in a way that
      // does not compile while the class and its namespace share the name MultiTaskIndicator.
      Grid.TaskStarted += Grid_TaskStarted;
      Grid.ExecuteTask += Grid_ExecuteTask;
      Grid.TaskEnded += Grid_TaskEnded;
      Grid.AllTasksEnded += Grid_AllTasksEnded;

      if (!IsPostBack)
      {
         // Set on first load only; in callbacks the grid's control state brings them back.
         Grid.ProcessingImageURL = ResolveUrl("~/images/processing.png");
         Grid.TaskFinishedImageURL = ResolveUrl("~/images/finished.png");

         string items = Request.QueryString["items"] ?? "7,20,1,100";
         Grid.DataSource = Array.ConvertAll(items.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries), int.Parse);
         Grid.DataBind();
      }
   }

   /// <summary>
   /// Gets the number of a row from its Number label.
   /// </summary>
   private int NumberOf(GridViewRow row)
   {
      return int.Parse(((Label)row.FindControl("Number")).Text);
   }

   protected void Grid_TaskStarted(object sender, MultiTaskIndicatorEventArgs e)
   {
      e.CurrentLabel.Text = "working on " + NumberOf(e.Row);
      e.CurrentBackColor = Color.LightYellow;
   }

   protected void Grid_ExecuteTask(object sender, MultiTaskIndicatorEventArgs e)
   {
      System.Threading.Thread.Sleep(500); // so that the progress can be seen

      int primes = 0;
      for (int n = 2; n <= NumberOf(e.Row); n++)
      {
         int divisor = 2;
         while (divisor * divisor <= n && n % divisor != 0)
            divisor++;
         if (divisor * divisor > n)
            primes++;
      }
      e.UserData = primes;
   }

   protected void Grid_TaskEnded(object sender, MultiTaskIndicatorEventArgs e)
   {
      int primes = (int)e.UserData;
      e.CurrentLabel.Text = primes + " primes";
      e.CurrentBackColor = primes == 0 ? Color.LightGray : Color.LightGreen;
      if (primes == 0)
         e.CurrentImageURL = ResolveUrl("~/images/none.png");
   }

   protected void Grid_AllTasksEnded(object sender, EventArgs e)
   {
      Anthem.Manager.AddScriptForClientSideEval("document.getElementById('status').innerHTML += 'All tasks ended.';");
   }

   /// <summary>
   /// Starts a run; called by the Start button.
   /// </summary>
   [Anthem.Method]
   public void Start()
   {
      Anthem.Manager.AddScriptForClientSideEval("document.getElementById('status').innerHTML = '';");
      Grid.StartTasks();
   }
</script>
<html>
<head><title>MultiTaskIndicator example</title></head>
<body>
   <form runat="server">
      <mti:MultiTaskIndicator ID="Grid" runat="server" AutoGenerateColumns="false" ImageID="Image" LabelID="Result" CancelButtonID="Cancel">
         <Columns>
            <asp:TemplateField HeaderText="Number">
               <ItemTemplate><asp:Label ID="Number" runat="server" Text='<%# Container.DataItem %>' /></ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField HeaderText="Primes up to it">
               <ItemTemplate>
                  <asp:Image ID="Image" runat="server" />
                  <asp:Label ID="Result" runat="server" Text="waiting" />
               </ItemTemplate>
            </asp:TemplateField>
         </Columns>
      </mti:MultiTaskIndicator>
      <input type="button" value="Start" onclick="Anthem_InvokePageMethod('Start', []);" />
      <asp:Button ID="Cancel" runat="server" Text="Cancel" />
      <div id="status"></div>
   </form>
</body>
</html>
