<%@ Page Language="C#" %>
<%@ Register Assembly="MultiTaskIndicator" Namespace="MultiTaskIndicator" TagPrefix="mti" %>
<script runat="server">
   // Test page, copied into example/ by the tests: each row's label is bound to text with an apostrophe,
   // and the query string ImageID, if given, names the grid's image control.

   protected void Page_Load(object sender, EventArgs e)
   {
      if (!IsPostBack)
      {
         Grid.ImageID = Request.QueryString["ImageID"] ?? Grid.ImageID;
         Grid.ProcessingImageURL = "processing.png";
         Grid.TaskFinishedImageURL = "finished.png";
         Grid.DataSource = new string[] { "it's", "O'Brien" };
         Grid.DataBind();
      }
   }

   [Anthem.Method]
   public void Start()
   {
      Grid.StartTasks();
   }
</script>
<html>
<body>
   <form runat="server">
      <mti:MultiTaskIndicator ID="Grid" runat="server" AutoGenerateColumns="false" ImageID="Image" LabelID="Result">
         <Columns>
            <asp:TemplateField>
               <ItemTemplate><asp:Image ID="Image" runat="server" /><asp:Label ID="Result" runat="server" Text='<%# Container.DataItem %>' /></ItemTemplate>
            </asp:TemplateField>
         </Columns>
      </mti:MultiTaskIndicator>
      <input type="button" value="Start" onclick="Anthem_InvokePageMethod('Start', []);" />
   </form>
</body>
</html>
