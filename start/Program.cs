/*
 * Example start: does MainActivity's part on this machine. The page name comes from the command
 * line as MainActivity takes it from the Intent's "page" extra, e.g. "Noticia" or "Foro/<title>".
 */
using System;
using Xamarin.Forms;

namespace BolsaSanidadCV.Start
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string page = args.Length > 0 ? args[0] : null;
            App app = Host.Start(page);
            Page shown = Host.ShownPage(app.MainPage);
            Console.WriteLine($"MainPage: {app.MainPage.GetType().Name}");
            Console.WriteLine($"Shown: {shown.GetType().Name} \"{shown.Title}\"");
        }
    }
}
