using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UninstallSurvey;
using Xunit;

namespace Tests
{
    public class SurveyTests
    {
        [Fact]
        public void StartupWindowIsWhereAppLooksForIt()
        {
            // App.xaml's StartupUri "SurveyWindowV2.xaml" resolves against the application's root.
            var assembly = typeof(CommonBLL).Assembly;
            using (var reader = new System.Resources.ResourceReader(assembly.GetManifestResourceStream("UninstallSurvey.g.resources")))
            {
                Assert.Contains("surveywindowv2.baml", reader.Cast<System.Collections.DictionaryEntry>().Select(e => (string)e.Key));
            }
        }

        [Fact]
        public void LoadsQuestionsAndPostsAnswers()
        {
            Assert.Null(CommonBLL.Instance.GetAllQuestions());
            Process server = StubServers.Start("survey.py", 18322);
            try
            {
                var questions = CommonBLL.Instance.GetAllQuestions();
                Assert.Equal("Thank you, from the survey server", questions.content.lables.thankStr);
                Assert.Equal("3", questions.content.msg[0].options[0].children[0].id);

                var answer = CommonBLL.Instance.PostAnswer(new SurveyPostAnswerModel
                {
                    records = new List<SurveyRecord> { new SurveyRecord { qId = "1", result = "6,8", imei = "35000" } }
                });
                Assert.Equal("0000", answer.code);
                Assert.Contains("\"result\": \"6,8\"", StubServers.Records(18322));
            }
            finally
            {
                server.Kill();
            }
        }
    }
}
