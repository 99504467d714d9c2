// Stand-in for the Navsuite's browser wrapper (cEXWB, an Internet Explorer control) and the HTML DOM
// interfaces it hands out. It downloads pages and reads their input elements; it runs no scripts.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Torrimex.Navsuite.Common.Interfaces;

namespace Torrimex.Navsuite.Common.Interfaces
{
    public interface IHTMLElement
    {
        void setAttribute(string strAttributeName, object AttributeValue, int lFlags);
    }

    public interface IHTMLElementCollection
    {
        object item(object name, object index);
    }
}

namespace Torrimex.Navsuite.Common.UI.BrowserWrapper
{
    public enum TextSizeWB { Smallest, Smaller, Medium, Larger, Largest }

    public enum DOCHOSTUIDBLCLK { DOCHOSTUIDBLCLK_DEFAULT, DOCHOSTUIDBLCLK_SHOWPROPERTIES, DOCHOSTUIDBLCLK_SHOWCODE }

    public delegate void AuthenticateEventHandler(object sender, AuthenticateEventArgs e);

    public delegate void DocumentCompleteEventHandler(object sender, DocumentCompleteEventArgs e);

    public class AuthenticateEventArgs : EventArgs
    {
        public bool handled;
        public string username;
        public string password;
    }

    public class DocumentCompleteEventArgs : EventArgs
    {
        public string url;
    }

    public class cEXWB : Control
    {
        private string _document = string.Empty;

        public event AuthenticateEventHandler WBAuthenticate;

        /// <summary>Raised with the url when a page has loaded, or failed to.</summary>
        public event DocumentCompleteEventHandler DocumentComplete;

        public string LocationUrl { get; set; }
        public bool OffLine { get; set; }
        public bool RegisterAsBrowser { get; set; }
        public bool RegisterAsDropTarget { get; set; }
        public bool RegisterForInternalDragDrop { get; set; }
        public bool SendSourceOnDocumentCompleteWBEx { get; set; }
        public bool Silent { get; set; }
        public TextSizeWB TextSize { get; set; }
        public int WBDOCDOWNLOADCTLFLAG { get; set; }
        public DOCHOSTUIDBLCLK WBDOCHOSTUIDBLCLK { get; set; }
        public int WBDOCHOSTUIFLAG { get; set; }

        public void Navigate(string url)
        {
            // WBAuthenticate is raised before every download, whereas a real browser asks for
            // credentials only when a server challenges. The credentials are used only if a
            // handler sets handled.
            AuthenticateEventArgs credentials = new AuthenticateEventArgs();
            if (this.WBAuthenticate != null)
            {
                this.WBAuthenticate(this, credentials);
            }
            WebClient client = new WebClient();
            if (credentials.handled)
            {
                client.Credentials = new NetworkCredential(credentials.username, credentials.password);
            }
            client.DownloadStringCompleted += delegate(object sender, DownloadStringCompletedEventArgs e)
            {
                client.Dispose();
                if (this.IsDisposed)
                {
                    return;
                }
                this.LocationUrl = url;
                this._document = e.Error == null && !e.Cancelled ? e.Result : string.Empty;
                if (this.DocumentComplete != null)
                {
                    this.DocumentComplete(this, new DocumentCompleteEventArgs { url = url });
                }
            };
            client.DownloadStringAsync(new Uri(url));
        }

        public IHTMLElementCollection GetElementsByTagName(bool allFrames, string tagName)
        {
            HtmlElementList elements = new HtmlElementList();
            // Elements are found by a regular-expression scan of the downloaded text rather than a
            // parsed DOM. So allFrames is ignored, and elements built by scripts never appear,
            // unlike in a browser.
            foreach (Match tag in Regex.Matches(this._document, "<" + Regex.Escape(tagName) + @"\b([^>]*)>", RegexOptions.IgnoreCase))
            {
                HtmlElement element = new HtmlElement();
                foreach (Match attribute in Regex.Matches(tag.Groups[1].Value, @"([\w-]+)\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s""'>]+))"))
                {
                    element.Attributes[attribute.Groups[1].Value.ToLowerInvariant()] = attribute.Groups[2].Value + attribute.Groups[3].Value + attribute.Groups[4].Value;
                }
                elements.Add(element);
            }
            return elements;
        }

        public object InvokeScript(string scriptName, object[] args)
        {
            return null;
        }

        private class HtmlElement : IHTMLElement
        {
            public readonly Dictionary<string, string> Attributes = new Dictionary<string, string>();

            public void setAttribute(string strAttributeName, object AttributeValue, int lFlags)
            {
                // Only this dictionary changes and lFlags is ignored. In a browser the change
                // would reach the live page.
                this.Attributes[strAttributeName.ToLowerInvariant()] = Convert.ToString(AttributeValue);
            }
        }

        /// <summary>item(name, index): the index-th element whose name or id is name, else null.</summary>
        private class HtmlElementList : List<HtmlElement>, IHTMLElementCollection
        {
            public object item(object name, object index)
            {
                List<HtmlElement> named = this.FindAll(e => IsNamed(e, "name", name) || IsNamed(e, "id", name));
                int i = Convert.ToInt32(index);
                return i < named.Count ? named[i] : null;
            }

            private static bool IsNamed(HtmlElement element, string attribute, object name)
            {
                string value;
                return element.Attributes.TryGetValue(attribute, out value) && value == Convert.ToString(name);
            }
        }
    }
}
