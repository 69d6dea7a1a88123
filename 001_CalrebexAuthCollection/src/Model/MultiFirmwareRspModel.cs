/*
 * Carries an array of MAC strings, null until assigned.
 */
namespace Calrebex.AuthCollection.Model
{
    public class MultiFirmwareRspModel
    {
        public string[] MixMacs { get; set; }
    }
}
