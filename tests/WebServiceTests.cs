using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using evritra.mivenor.service.evrirex.rescue.Business;
using evritra.mivenor.service.evrirex.rescue.Entity.Contract;
using evritra.mivenor.service.evrirex.rescue.manager;
using Xunit;

namespace Tests
{
    [Collection("stubs")]
    public class WebServiceTests
    {
        private readonly ResourceManager manager = ResourceManager.SingleInstance;

        [Fact]
        public void ListsBrandsOfCategoryAndPairs()
        {
            Assert.Equal(new[] { "Evritra", "Pritatro" }, manager.GetAllBrands("phone").Select(b => b.Value));
            // The rescue view keys each pair "brandId-brandKey-category" and splits it again.
            var pairs = ((Newtonsoft.Json.Linq.JArray)manager.GetCategoryBrands()).Select(j => j.Value<string>("brandId") + "-" + j.Value<string>("brandKey") + "-" + j.Value<string>("category"));
            Assert.Equal(new[] { "11-evritra-phone", "12-pritatro-phone", "11-evritra-tablet" }, pairs);
            Assert.Null(manager.GetAllBrands("watch"));
        }

        [Fact]
        public void ListsProductsModelsRecipeAndHWCodes()
        {
            var products = manager.GetProducts("phone", "pritatro", "");
            Assert.Equal(3, products.ModelList.Count);
            Assert.Empty(products.MoreModelList);
            var models = manager.GetDeviceModelByBrand("phone", "pritatro", "pritatro g5");
            Assert.Equal(new[] { "XT1001", "XT1002" }, models.ModelList.Select(m => m.ModelName));
            Assert.EndsWith("/recipes/fastboot", manager.GetRescueRecipeContent("XT1001").Recipe);
            Assert.Equal(new[] { "HW01", "HW02" }, manager.GetHWCodeList("XT1001").HWCodes);
            Assert.Null(manager.GetRescueRecipeContent("XT9999"));
        }

        [Fact]
        public void MatchesResourceStepByStepAndByFastboot()
        {
            var request = new ResourceRequestModel();
            request.AddParameter("modelName", "XT1001");
            var asked = manager.GetRescueResources(request, out string code);
            Assert.Equal("memory", asked.ParamProperty.PropertyValue);
            Assert.Equal(new[] { "3G", "4G" }, asked.ParamValues);

            request.AddParameter("memory", asked.ParamValues[1]);
            var matched = manager.GetRescueResources(request, out code);
            Assert.Equal("0000", code);
            Assert.Equal("XT1001_CN_4G.zip", matched.RomResource.Name);

            var fastboot = new ResourceRequestModel { modelName = "XT1002", imei = "35000", sn = "ZY1" };
            fastboot.ParamsMapping["simCount"] = "Dual";
            Assert.Equal("HW03", manager.GetRescueResources(fastboot, out code, true).HWCode);

            request.AddParameter("modelName", "XT9999");
            Assert.Null(manager.GetRescueResources(request, out code));
            Assert.Equal("4040", code);
        }

        [Fact]
        public void FetchesStepTipsAndHelp()
        {
            // The steps ask their tips by their key: the model step's, or the parameter's name.
            var tips = new BlockingCollection<StepTipsResponseModel>();
            Assert.Null(StepTipsResource.SingleInstance.BeginLoad("memory", (key, model) => tips.Add(model)));
            Assert.Contains("About phone", tips.Take().TipsContent);
            Assert.Equal("model tips", manager.GetStepTips("modelName").Single().TipsTitle);
            Assert.Equal(3, manager.GetStepTips().Count);
            Assert.Equal("Phone not found", manager.GetHelp("manual").Prompts[0].Title);
        }

        [Fact]
        public void SyncsRescueResult()
        {
            var id = evritra.mivenor.service.evrirex.rescue.ServiceProxy.WebServiceProxy.SingleInstance.SyncRescueFlashInfo(
                new RescueDeviceInfoModel { ModelName = "XT1001", IMEI = "35000", RescueResult = true });
            Assert.True((int)(Newtonsoft.Json.Linq.JToken)id > 0);
            Assert.Contains("\"IMEI\": \"35000\"", StubServers.Records());
        }
    }
}
