/*
 * Each test builds its input inline, often as literal JSON deserialized with Newtonsoft.Json, and
 * checks the output against fixed expected values, so the expectations record the exact text
 * formats the app produces. The constructor gives every test a new data folder through Host before
 * the test runs. Several tests pin edge cases: a malformed formula gives 0, a wrong password gives
 * an empty string, an unparseable phone number gives an empty string, empty hex gives a zero
 * vector and an unknown taxonomy id falls back to a default.
 */
using System.Collections.Generic;
using Bubbles_ME;
using CryptoService;
using Estimates;
using Newtonsoft.Json;
using RestService;
using Taxonomy;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The app's files that the core uses or that stand alone: formulas, encryption, phone numbers,
    /// endpoint templates, colour strings and the extrusion models.
    /// </summary>
    public class AppModelTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for every Fact, so this runs before each test
        /// and no test sees another test's files.
        /// </summary>
        public AppModelTests() { Host.NewDataFolder(); }

        [Fact]
        public void FormulaSolvesWithVariablesAndPrecedence()
        {
            var area = new Formula("Width * Height");
            // Variables come back in the order they appear in the expression.
            Assert.Equal(new List<string> { "Width", "Height" }, area.GetVariables());
            Assert.Equal(12f, area.Solve(new Dictionary<string, float> { { "Width", 3 }, { "Height", 4 } }));
            // Multiplication binds first: 3 * 4 = 12, then 2 + 12 = 14.
            Assert.Equal(14f, new Formula("2 + 3 * 4").Solve(new Dictionary<string, float>()));
            // Subtraction keeps its operands' order, beside a later "+" or an earlier "*".
            Assert.Equal(5f, new Formula("6 - 4 + 3").Solve(new Dictionary<string, float>()));
            // Worked: 6 - 4 + 3 = 2 + 3 = 5, not 6 - 7 = -1. And 10 - 2 * 3 = 10 - 6 = 4, not 8 *
            // 3 = 24.
            Assert.Equal(4f, new Formula("10 - 2 * 3").Solve(new Dictionary<string, float>()));
            // An operator with no left operand yields 0 rather than an exception.
            Assert.Equal(0f, new Formula("* 2").Solve(new Dictionary<string, float>()));
            Assert.Equal(7f, new Formula("7").Solve(new Dictionary<string, float>()));
        }

        [Fact]
        public void PasswordEncryptionRoundTripsAndAWrongPasswordGivesNothing()
        {
            var sealedText = Encrypt.EncryptWithPassword("device-42", "secret");
            Assert.Equal("device-42", Decrypt.DecryptWithPassword(sealedText, "secret"));
            // Decrypting with the wrong password returns an empty string instead of throwing.
            Assert.Equal("", Decrypt.DecryptWithPassword(sealedText, "wrong"));
            // The same plaintext and password encrypt to different text on each call, so a test
            // can only check the round trip, never a fixed ciphertext.
            Assert.NotEqual(sealedText, Encrypt.EncryptWithPassword("device-42", "secret"));
        }

        [Fact]
        public void PhoneNumbersAreValidatedAndFormatted()
        {
            Assert.True("(415) 555-2671".IsPhoneNumber());
            Assert.False("12345".IsPhoneNumber());
            // With true, a US number is given in international form: country code 1, then digits
            // only.
            Assert.Equal("+14155552671", "415 555 2671".GetPhoneNumber(true));
            Assert.Equal("(415) 555-2671", "+1 415 555 2671".GetPhoneNumber());
            // A non-US number keeps its international spacing, while a +1 number becomes the (415)
            // 555-2671 layout.
            Assert.Equal("+44 20 7946 0958", "+44 20 7946 0958".GetPhoneNumber());
            Assert.Equal("", "not a number".GetPhoneNumber());
        }

        [Fact]
        public void EndpointParamsBuildTheBodyAndQueriesTheUrl()
        {
            var ep = JsonConvert.DeserializeObject<JSONEndPoint>(
                "{\"Name\":\"POST - CAPIAuthLogIn\",\"Endpoint\":\"/auth/login\",\"Params\":[{\"Type\":\"STRING\",\"Name\":\"email\"},{\"Type\":\"STRING\",\"Name\":\"password\"},{\"Type\":\"DICTIONARY\",\"Name\":\"device\",\"ParamsDict\":[{\"Type\":\"BOOL\",\"Name\":\"tablet\"}]}]}");
            ep.SetParamValue("email", "a@b.c");
            // A comma-separated path reaches the nested tablet parameter inside the device
            // dictionary.
            ep.SetParamValue("device,tablet", "true");
            var body = JsonConvert.DeserializeObject<Dictionary<string, object>>(ep.Parse());
            Assert.Equal("a@b.c", body["email"]);
            // A parameter that was never given a value is left out of the body.
            Assert.False(body.ContainsKey("password"));
            // The raw text has a space on each side of the colon, and a BOOL value is written
            // unquoted.
            Assert.Contains("\"tablet\" : true", ep.Parse());

            ep.ClearParamValues();
            // After clearing, the body is only braces and whitespace.
            Assert.Equal("", ep.Parse().Replace("{", "").Replace("}", "").Trim());

            ep.Queries = new Dictionary<string, string> { { "startIndex", "0" }, { "maxLimit", "20" } };
            // Queries are appended after ? in insertion order and joined by &.
            Assert.Equal("/auth/login?startIndex=0&maxLimit=20", ep.GetFullURL());
        }

        [Fact]
        public void ColourStringsConvertBothWays()
        {
            // Each channel becomes two hex digits: 1 → FF, 0.5 → 80, 0 → 00.
            Assert.Equal("FF8000", ColoredStringHelper.ParseColorToHex(new Color(1f, 0.5f, 0f)));
            var c = ColoredStringHelper.ParseHexToColor("3366CC", 0.5f);
            // Worked: 0x33 = 51 and 51/255 = 0.2; 0x66 = 102 → 0.4; 0xCC = 204 → 0.8. Alpha is
            // taken from the argument.
            Assert.Equal(new Color(0.2f, 0.4f, 0.8f, 0.5f), c);
            Assert.Equal(Vector3.zero, ColoredStringHelper.ParseHexToRGB(""));
        }

        [Fact]
        public void ExtrusionModelsReadTheFloorPlanJson()
        {
            // extruded_json is a JSON document stored as a string inside the outer JSON, so it is
            // deserialized a second time.
            var outer = JsonConvert.DeserializeObject<Extruded>("{\"extruded_json\":\"{\\\"ImgWidth\\\":800,\\\"ImgHeight\\\":600,\\\"ScaleFactor\\\":0.01,\\\"WallPosition\\\":[{\\\"WallPair\\\":{\\\"Points\\\":[{\\\"x\\\":0,\\\"y\\\":0},{\\\"x\\\":400,\\\"y\\\":0}],\\\"WallWidth\\\":12}}],\\\"DoorPosition\\\":[],\\\"WindowPosition\\\":[]}\"}");
            var plan = JsonConvert.DeserializeObject<Extruded_Json>(outer.extruded_json);
            Assert.Equal(800, plan.ImgWidth);
            var wall = plan.WallPosition[0].WallPair;
            Assert.Equal(new Vector2(400, 0), wall.Points[1].ToVector2());
            Assert.Equal(12, wall.WallWidth);
            // WallHeight is absent from the JSON, so this value comes from the model's own
            // default.
            Assert.Equal(2.7432f, wall.WallHeight);
        }
    

        [Fact]
        public void DoorTaxonomyIdsMapToDoorSettings()
        {
            // The ids are used by position in the taxonomy tables, so the expected results depend
            // on the order of those tables.
            Assert.Equal(BaseDoorController.DoorOpening.Double, TaxonomyHelper.MapDoorConfigurationIdToDoorOpening(TaxonomyHelper.Door_ConfigurationAttributeIds[1]));
            // An id that is not in the table maps to Single.
            Assert.Equal(BaseDoorController.DoorOpening.Single, TaxonomyHelper.MapDoorConfigurationIdToDoorOpening("unknown"));
            Assert.Equal(BaseDoorController.OpeningMechanisms.Hinged, TaxonomyHelper.MapDoorMechanismIdToOpeningMechanism(TaxonomyHelper.Door_HandingMechanismIds[1]));
            Assert.Equal(BaseDoorController.DoorHanding.LHR, TaxonomyHelper.MapDoorHandingIdToDoorHanding(TaxonomyHelper.Door_HandingAttributeIds[1]));

            string keyed = TaxonomyHelper.Door_HandingKeyedAttributeIds[0], unkeyed = TaxonomyHelper.Door_HandingKeyedAttributeIds[1];
            string single = TaxonomyHelper.Door_ConfigurationAttributeIds[0], pair = TaxonomyHelper.Door_ConfigurationAttributeIds[1];
            // With the single configuration and the unkeyed id, the result is None.
            Assert.Equal(BaseDoorController.KeyedSide.None, TaxonomyHelper.MapDoorHandingKeyedIdToDoorHandingKeyed(single, unkeyed, "", ""));
            // With the pair configuration, the keyed id in both of the last two arguments gives
            // Both.
            Assert.Equal(BaseDoorController.KeyedSide.Both, TaxonomyHelper.MapDoorHandingKeyedIdToDoorHandingKeyed(pair, "", keyed, keyed));
            // With the pair configuration, the keyed id only in the fourth argument gives Right.
            Assert.Equal(BaseDoorController.KeyedSide.Right, TaxonomyHelper.MapDoorHandingKeyedIdToDoorHandingKeyed(pair, "", unkeyed, keyed));
        }
    }
}
