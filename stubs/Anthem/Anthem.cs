// Stand-in for Anthem.NET, an AJAX library for ASP.NET WebForms that no package registry serves.
// Written from what MultiTaskIndicator calls of it: [Anthem.Method], Anthem.GridView and
// Anthem.Manager (AddScriptForClientSideEval, WriteValue), with the callback they rest on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.UI;

namespace Anthem
{
   /// <summary>
   /// Marks a method of a page or a registered control that the browser may call.
   /// </summary>
   [AttributeUsage(AttributeTargets.Method)]
   public class MethodAttribute : Attribute
   {
   }

   /// <summary>
   /// GridView whose [Anthem.Method] methods the browser can call by its ClientID.
   /// </summary>
   public class GridView : System.Web.UI.WebControls.GridView
   {
      /// <summary>
      /// Loads the grid and registers it with the Manager.
      /// </summary>
      /// <param name="e">Event Arguments</param>
      protected override void OnLoad(EventArgs e)
      {
         base.OnLoad(e);
         Manager.Register(this);
      }
   }

   /// <summary>
   /// Keeps the registered controls and the queued scripts of one request, and answers the browser's callbacks.
   /// </summary>
   public class Manager
   {
      /// <summary>
      /// Browser functions that post a callback and run the scripts of its answer.
      /// </summary>
      private const string ClientScript = @"
function Anthem_InvokePageMethod(methodName, args, callBack)
{
   Anthem_InvokeControlMethod('', methodName, args, callBack);
}
function Anthem_InvokeControlMethod(clientID, methodName, args, callBack)
{
   var data = new URLSearchParams(new FormData(document.forms[0]));
   data.append('Anthem_CallBack', 'true');
   data.append('Anthem_Control', clientID);
   data.append('Anthem_Method', methodName);
   for (var i = 0; i < args.length; i++)
      data.append('Anthem_Arg', args[i]);
   var request = new XMLHttpRequest();
   request.open('POST', location.href);
   request.onload = function ()
   {
      var result = JSON.parse(request.responseText);
      for (var i = 0; i < result.script.length; i++)
         window.eval(result.script[i]);
      if (callBack)
         callBack(result);
      else if (result.error)
         alert(result.error);
   };
   request.send(data);
}";

      /// <summary>
      /// Page of the request
      /// </summary>
      private Page _page;
      /// <summary>
      /// Registered controls by ClientID
      /// </summary>
      private Dictionary<string, Control> _controls = new Dictionary<string, Control>();
      /// <summary>
      /// Scripts queued for the browser, in order
      /// </summary>
      private List<string> _scripts = new List<string>();

      /// <summary>
      /// Gets the Manager of the current request.
      /// </summary>
      private static Manager Current
      {
         get
         {
            Manager manager = (Manager)HttpContext.Current.Items[typeof(Manager)];
            if (manager == null)
               HttpContext.Current.Items[typeof(Manager)] = manager = new Manager();
            return manager;
         }
      }

      /// <summary>
      /// Registers a control whose methods the browser may call. The first registration of a request
      /// answers a callback once the page has loaded, or else writes the browser functions into the page.
      /// </summary>
      /// <param name="control">Control to register.</param>
      public static void Register(Control control)
      {
         Manager manager = Current;
         if (manager._page == null)
         {
            manager._page = control.Page;
            if (control.Page.Request.Form["Anthem_CallBack"] == "true")
               control.Page.LoadComplete += manager.AnswerCallBack;
            else
               control.Page.PreRenderComplete += manager.WriteClientScript;
         }
         manager._controls[control.ClientID] = control;
      }

      /// <summary>
      /// Queues a script that the browser runs after this request.
      /// </summary>
      /// <param name="script">Javascript code.</param>
      public static void AddScriptForClientSideEval(string script)
      {
         Current._scripts.Add(script);
      }

      /// <summary>
      /// Appends a value as a Javascript literal: null, a boolean, a number or a quoted string.
      /// </summary>
      /// <param name="sb">Where the literal goes.</param>
      /// <param name="value">Value to write.</param>
      public static void WriteValue(StringBuilder sb, object value)
      {
         TypeCode code = Convert.GetTypeCode(value);
         if (value == null)
            sb.Append("null");
         else if (code == TypeCode.Boolean)
            sb.Append((bool)value ? "true" : "false");
         else if (code >= TypeCode.SByte && code <= TypeCode.Decimal && !(value is Enum))
            sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
         else
         {
            sb.Append('"');
            foreach (char c in value.ToString())
            {
               if (c == '"' || c == '\\')
                  sb.Append('\\').Append(c);
               else if (c < ' ')
                  sb.AppendFormat("\\u{0:x4}", (int)c);
               else
                  sb.Append(c);
            }
            sb.Append('"');
         }
      }

      /// <summary>
      /// Writes the browser functions and the queued scripts into an ordinary page.
      /// </summary>
      private void WriteClientScript(object sender, EventArgs e)
      {
         _page.ClientScript.RegisterClientScriptBlock(typeof(Manager), "Anthem", ClientScript, true);
         _page.ClientScript.RegisterStartupScript(typeof(Manager), "Anthem", string.Join("\n", _scripts), true);
      }

      /// <summary>
      /// Calls the [Anthem.Method] that the browser names and answers with its value, its error and
      /// the queued scripts, without rendering the page.
      /// </summary>
      private void AnswerCallBack(object sender, EventArgs e)
      {
         HttpRequest request = _page.Request;
         object value = null;
         string error = null;
         try
         {
            string controlID = request.Form["Anthem_Control"];
            object target = controlID == "" ? _page : _controls[controlID];
            MethodInfo method = target.GetType().GetMethod(request.Form["Anthem_Method"]);
            if (method == null || !method.IsDefined(typeof(MethodAttribute), true))
               throw new MissingMethodException(target.GetType().Name, request.Form["Anthem_Method"]);

            ParameterInfo[] parameters = method.GetParameters();
            string[] args = request.Form.GetValues("Anthem_Arg") ?? new string[0];
            object[] values = new object[parameters.Length];
            for (int i = 0; i < values.Length; i++)
               values[i] = Convert.ChangeType(args[i], parameters[i].ParameterType, CultureInfo.InvariantCulture);
            value = method.Invoke(target, values);
         }
         catch (TargetInvocationException ex)
         {
            error = ex.InnerException.Message;
         }
         catch (Exception ex)
         {
            error = ex.Message;
         }

         StringBuilder sb = new StringBuilder("{\"value\":");
         WriteValue(sb, value);
         sb.Append(",\"error\":");
         WriteValue(sb, error);
         sb.Append(",\"script\":[");
         for (int i = 0; i < _scripts.Count; i++)
         {
            if (i > 0)
               sb.Append(',');
            WriteValue(sb, _scripts[i]);
         }
         sb.Append("]}");

         _page.Response.Clear();
         _page.Response.ContentType = "application/json";
         _page.Response.Write(sb.ToString());
         _page.Response.End();
      }
   }
}
