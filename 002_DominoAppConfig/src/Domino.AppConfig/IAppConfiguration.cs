namespace Domino.AppConfig
{
    /// <summary>
    /// initalize required parameters
    /// </summary>
    public interface IAppConfiguration
    {
        /// <summary>
        /// initializinf identiy parameters or any required parameter
        /// </summary>
        void Init();
    }


}
