/*
 * Plain data holder pairing a code string with an extConfig string.
 */
namespace Calrebex.AuthCollection.Auth.AuthBLL
{
    public class GeneralTransInstructionsModel
    {
        public string code { get; set; }
        public string extConfig { get; set; }
    }
}
