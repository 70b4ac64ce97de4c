using System.Collections.Generic;
using System.Linq;
using System.Text;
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
            Assert.Contains("\"tablet\"", manager.GetCategoryBrands().ToString());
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
            var tips = manager.GetStepTips("XT1001").Single();
            Assert.Contains("power and volume", Encoding.UTF8.GetString(System.Convert.FromBase64String(tips.TipsContent)));
            Assert.Equal(2, manager.GetStepTips().Count);
            Assert.Equal("Phone not found", manager.GetHelp("rescue").Prompts[0].Title);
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
