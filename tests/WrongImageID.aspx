<%@ Page Language="C#" %>
<%@ Register Assembly="MultiTaskIndicator" Namespace="MultiTaskIndicator" TagPrefix="mti" %>
<script runat="server">
   // Test page, copied into example/ by the tests: the grid's ImageID names no control of its rows.

   protected void Page_Load(object sender, EventArgs e)
   {
      if (!IsPostBack)
      {
         Grid.DataSource = new int[] { 1, 2 };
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
      <mti:MultiTaskIndicator ID="Grid" runat="server" AutoGenerateColumns="false" ImageID="Missing" LabelID="Result">
         <Columns>
            <asp:TemplateField>
               <ItemTemplate><asp:Image ID="Image" runat="server" /><asp:Label ID="Result" runat="server" Text="waiting" /></ItemTemplate>
            </asp:TemplateField>
         </Columns>
      </mti:MultiTaskIndicator>
      <input type="button" value="Start" onclick="Anthem_InvokePageMethod('Start', []);" />
   </form>
</body>
</html>
