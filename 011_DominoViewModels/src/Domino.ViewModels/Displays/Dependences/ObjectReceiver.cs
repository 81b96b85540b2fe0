/*
 * Carries a controller name with untyped input data and converts that data into a requested class
 * by parsing its ToString() text as JSON.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class ObjectReceiver : IObjectReceiver, IControllerNameHolder
    {
        public ControllerName ControllerName { get; set; }
        public object InputData { get; set; }
        
        /// <summary>
        /// A new settings object is built on each read. Null JSON values are skipped, so target
        /// members keep their initialized values.
        /// </summary>
        [JsonIgnore]
        public JsonSerializerSettings SerializerSettings => new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
        };

        /// <summary>
        /// InputData must be set before this call, since ToString() is called on it directly.
        /// </summary>
        public T ConvertInputData<T>() where T : class
        {
            return JsonConvert.DeserializeObject<T>(InputData.ToString(), SerializerSettings);
        }
    }
}
