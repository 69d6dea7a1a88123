// 事件码命名空间：以下文件 using 了它（BluetoothTokenAuth、LinuxAuth、BluetoothAuth_Product、BluetoothTokenAuth_Product），
// 但没有名称经由它解析，因此只需在本程序集中声明。
namespace Calrebex.AuthCollection.Code.CalrebexEventCodes
{
}
