/*
 * Stand-in for the Android WebView renderer (a browser is not rebuilt here). It loads a WebView's
 * Source through the app's server setting, keeping the session's cookies, raises Navigating and
 * Navigated, and answers EvaluateJavaScriptAsync for the two kinds of script that the pages send:
 * document.documentElement.outerHTML, serialized and JSON-quoted as Android's evaluateJavascript
 * gives it, and a form's submit(). Any other script is not run and gives null. Fill and Submit do
 * what the user does in the page's form; the captcha has no service behind it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using HtmlAgilityPack;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace BolsaSanidadCV.Start
{
    public class Browser
    {
        static readonly Regex SubmitScript = new Regex(@"getElementById\('([^']+)'\)\.submit\(\)");
        static readonly Regex Entity = new Regex("&(#[0-9]+|#x[0-9a-fA-F]+|[a-zA-Z]+);");
        readonly WebView _view;
        readonly HttpClient _client = new HttpClient(BolsaSanidadCVXamarin.Helpers.ServerSettings.Handler(new HttpClientHandler { CookieContainer = new CookieContainer() }));
        readonly Dictionary<string, string> _typed = new Dictionary<string, string>();
        Uri _url;
        HtmlDocument _document = new HtmlDocument();

        public Browser(WebView view)
        {
            _view = view;
            view.EvaluateJavaScriptRequested += Evaluate;
            view.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(WebView.Source)) Open(); };
            Open();
        }

        /// <summary>The page as a browser serializes it: character entities come out as characters.</summary>
        public string OuterHtml => Entity.Replace(_document.DocumentNode.OuterHtml,
            m => m.Value is "&amp;" or "&lt;" or "&gt;" or "&quot;" or "&nbsp;" ? m.Value : WebUtility.HtmlDecode(m.Value));

        public void Fill(string name, string value) => _typed[name] = value;

        public Task Submit(string formId)
        {
            var form = _document.GetElementbyId(formId);
            var action = new Uri(_url, WebUtility.HtmlDecode(form.GetAttributeValue("action", _url.ToString())));
            var fields = form.Descendants().Where(n => (n.Name == "input" || n.Name == "textarea") && n.GetAttributeValue("name", null) != null)
                .Select(n => new KeyValuePair<string, string>(n.GetAttributeValue("name", null),
                    _typed.TryGetValue(n.GetAttributeValue("name", null), out var typed) ? typed : n.Name == "textarea" ? n.InnerText : n.GetAttributeValue("value", "")))
                .ToList();
            _typed.Clear();
            return Load(action, new HttpRequestMessage(HttpMethod.Post, action) { Content = new FormUrlEncodedContent(fields) });
        }

        void Open()
        {
            if (_view.Source is UrlWebViewSource source && source.Url != null)
                Task.Run(() => Load(new Uri(source.Url), new HttpRequestMessage(HttpMethod.Get, source.Url)));
        }

        async Task Load(Uri url, HttpRequestMessage request)
        {
            var controller = (IWebViewController)_view;
            controller.SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, _view.Source, url.ToString()));
            var result = WebNavigationResult.Success;
            try
            {
                var response = await _client.SendAsync(request);
                result = response.IsSuccessStatusCode ? WebNavigationResult.Success : WebNavigationResult.Failure;
                _document = new HtmlDocument();
                _document.LoadHtml(await response.Content.ReadAsStringAsync());
                _url = url;
            }
            catch (HttpRequestException)
            {
                result = WebNavigationResult.Failure;
            }
            controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, _view.Source, url.ToString(), result));
        }

        Task<string> Evaluate(string script)
        {
            if (script.Contains("outerHTML"))
                return Task.FromResult(JsonConvert.SerializeObject(OuterHtml, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeHtml }));
            var submit = SubmitScript.Match(script);
            // As in a browser, the form is sent after the script returns.
            if (submit.Success)
                Task.Run(() => Submit(submit.Groups[1].Value));
            return Task.FromResult("null");
        }
    }
}
