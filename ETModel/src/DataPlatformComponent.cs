/*
 * Component that holds an IDAConsumer in its DA field and a Scanner.
 */
namespace ETModel
{
    public class DataPlatformComponent : SingleComponent<DataPlatformComponent>
    {
		public IDAConsumer DA;
		public Scanner Scanner;
    }
}
