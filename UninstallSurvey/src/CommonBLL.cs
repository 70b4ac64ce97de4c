using System;
using System.Configuration;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace UninstallSurvey
{
    /// <summary>Talks to the survey server, whose address is the SurveyServerUrl setting (App.config).</summary>
    public class CommonBLL
    {
        public static CommonBLL Instance { get; } = new CommonBLL();

        private readonly string ServerUrl = ConfigurationManager.AppSettings["SurveyServerUrl"];

        public SurveyResponseModel GetAllQuestions()
        {
            return Post<SurveyResponseModel>("/survey/questions", null);
        }

        public SurveyPostResponseModel PostAnswer(SurveyPostAnswerModel model)
        {
            return Post<SurveyPostResponseModel>("/survey/answer", model);
        }

        /// <summary>Posts the body as JSON; no answer gives null.</summary>
        private T Post<T>(string path, object body) where T : class
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    return JsonConvert.DeserializeObject<T>(client.UploadString(ServerUrl + path, JsonConvert.SerializeObject(body ?? new object())));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
