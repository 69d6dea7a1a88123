/*
 * Groups three strings for the burn library version and the burning tool's name and version, all
 * null until set.
 */
namespace Calrebex.AuthCollection.Model
{
    /// <summary>
    /// 该对象业务跟随输入和输出
    /// </summary>
  public  class AuthReportModel
    {
    /// <summary>
    /// 固件,单片机
    /// </summary>
        public string BurnLibraryVersion { get; set; }

        public string BurningToolName { get; set; }

        public string BurningToolVersion { get; set; }
    }
}
