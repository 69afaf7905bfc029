/*
 * Downloads the video list as a JSON array of Video; there is no catch, so network or parse
 * exceptions reach the caller.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using BolsaSanidadCV.Entity;
using Newtonsoft.Json;

namespace BolsaSanidadCV.Scraper {
    public static class VideosScraper {
        public static async Task<Video[]> GetVideos() {

            var httpClient = new HttpClient(BolsaSanidadCVXamarin.Helpers.ServerSettings.Handler());

            var json = await httpClient.GetStringAsync(
                "https://storage.example/data/videos.txt");

            return JsonConvert.DeserializeObject<Video[]>(json.Replace("\n", ""));
        }
    }
}
