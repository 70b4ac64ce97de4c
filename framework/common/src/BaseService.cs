using System;
using System.Net;
using System.Text;
using evritra.mivenor.service.common.log;
using evritra.mivenor.service.common.utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace evritra.mivenor.service.common.webservices.Services
{
    /// <summary>
    /// Calls the web service: Work posts a request, Do runs it and hands back the answer's data.
    /// An answer is {code, desc, data}; a call that gets no answer gives null.
    /// </summary>
    public class BaseService
    {
        public JToken Do(Func<object, JToken> work)
        {
            return Do(work, null);
        }

        public JToken Do(Func<object, JToken> work, object parameter)
        {
            return Do(work, parameter, 0);
        }

        /// <summary>Tries again up to retryTimes more times while no answer comes.</summary>
        public JToken Do(Func<object, JToken> work, object parameter, int retryTimes)
        {
            JToken answer = null;
            for (int i = 0; i <= retryTimes && answer == null; i++)
            {
                answer = Call(work, parameter);
            }
            return answer?["data"];
        }

        public JToken Do(Func<object, JToken> work, object parameter, bool logAnswer, out string code)
        {
            JToken answer = Call(work, parameter);
            code = answer?.Value<string>("code");
            if (logAnswer)
            {
                LogHelper.LogInstance.Info(string.Format("web service answer: {0}", answer));
            }
            return answer?["data"];
        }

        private static JToken Call(Func<object, JToken> work, object parameter)
        {
            try
            {
                return work(parameter);
            }
            catch (Exception ex)
            {
                LogHelper.LogInstance.Error("web service call failed: " + ex.Message);
                return null;
            }
        }

        /// <summary>Posts the parameter as JSON to the url (relative to ServiceInterfaceUrl) and returns the answer.</summary>
        public JToken Work(object parameter, string url)
        {
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                string address = new Uri(new Uri(Configurations.ServiceInterfaceUrl), url).ToString();
                string answer = client.UploadString(address, JsonConvert.SerializeObject(parameter ?? new object()));
                JObject json = JObject.Parse(answer);
                string desc = json.Value<string>("desc");
                if (json.Value<string>("code") != Content.StaticResource.Content.SUCCESS_CODE && !string.IsNullOrEmpty(desc))
                {
                    LogHelper.LogInstance.Info(string.Format("{0}: {1}", url, desc));
                }
                return json;
            }
        }
    }

    public class Services : BaseService
    {
        public JToken Request(string url, object parameter)
        {
            return Do(p => Work(p, url), parameter);
        }
    }
}
