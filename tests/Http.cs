using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace CaltaDor.Web.UI.Tests
{
	/// <summary>
	/// Reads the served example as a browser would: GETs the page and posts its form back.
	/// </summary>
	public static class Http
	{
		public const string Site = "http://127.0.0.1:8480/";

		/// <summary>
		/// The example site's folder, where Save and Print write their files.
		/// </summary>
		public static readonly string Folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../example"));

		public static string Get(string path = "Default.aspx")
		{
			using (WebClient web = new WebClient { Encoding = Encoding.UTF8 })
				return web.DownloadString(Site + path);
		}

		/// <summary>
		/// Posts the page's hidden fields and each select's chosen value; fields are name, value pairs that override them.
		/// </summary>
		public static string Post(string page, params string[] fields)
		{
			Dictionary<string, string> form = new Dictionary<string, string>();
			foreach (Match m in Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
				form[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
			foreach (Match m in Regex.Matches(page, "<select name=\"([^\"]+)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
			{
				Match option = Regex.Match(m.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
				if (!option.Success)
					option = Regex.Match(m.Groups[2].Value, "<option value=\"([^\"]*)\"");
				form[m.Groups[1].Value] = WebUtility.HtmlDecode(option.Groups[1].Value);
			}
			for (int i = 0; i < fields.Length; i += 2)
				form[fields[i]] = fields[i + 1];

			StringBuilder body = new StringBuilder();
			foreach (KeyValuePair<string, string> field in form)
				body.Append(Uri.EscapeDataString(field.Key)).Append('=').Append(Uri.EscapeDataString(field.Value)).Append('&');
			using (WebClient web = new WebClient { Encoding = Encoding.UTF8 })
			{
				web.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
				return web.UploadString(Site + "Default.aspx", body.ToString());
			}
		}

		/// <summary>
		/// The name of a control in a grid's pager, such as "xmlGrid$ctl08$Next".
		/// </summary>
		public static string Pager(string page, string grid, string control)
		{
			return Regex.Match(page, "name=\"(" + grid + "\\$ctl\\d+\\$)WJPageList\"").Groups[1].Value + control;
		}

		/// <summary>
		/// The pager's text without markup, such as "第1页，共5页，共22条".
		/// </summary>
		public static string PagerText(string page, string grid)
		{
			return Regex.Replace(Regex.Match(Table(page, grid), "第&nbsp;.*?条|<font color = '#ff0000'>没有.*?</font>").Value, "<[^>]+>|&nbsp;", "");
		}

		/// <summary>
		/// The first cell of each row of a grid: the ids of the rows shown.
		/// </summary>
		public static List<int> Ids(string page, string grid)
		{
			List<int> ids = new List<int>();
			foreach (Match m in Regex.Matches(Table(page, grid), "<tr[^>]*>\\s*(?:<td><input [^>]*chkOne[^>]*/></td>)?<td>(\\d+)</td>"))
				ids.Add(int.Parse(m.Groups[1].Value));
			return ids;
		}

		/// <summary>
		/// A grid's markup, from its table up to the end of its pager.
		/// </summary>
		public static string Table(string page, string grid)
		{
			int start = page.IndexOf("id=\"" + grid + "\"");
			Xunit.Assert.True(start >= 0, "no grid " + grid + " in the page:\n" + page);
			return page.Substring(start, page.IndexOf("</table>", start) - start);
		}
	}
}
