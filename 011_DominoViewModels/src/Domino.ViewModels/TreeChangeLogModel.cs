/*
 * One change-log entry for a tree in a given period and company, holding untyped changed objects.
 * Each ObjectFor method reads only the first changed object and converts it by serializing it to
 * JSON and deserializing that into the wanted type. This works whatever the stored object's
 * runtime type is, as long as its JSON has the right shape.
 */
using MongoDB.Bson.Serialization.Attributes;
using System.Collections.Generic;
using Domino.CommonResource.Enums;
using System.Linq;
using Newtonsoft.Json;


namespace Domino.ViewModels
{
    public class TreeChangeLogModel
    {
        public TreeChangeLogModel()
        {
            ChangedObjects = new List<object>();
        }
        public int TreeId { get; set; }
        public int PeriodId { get; set; }
        public TreeLogType TreeLogType { get; set; }
        public List<object> ChangedObjects { get; set; }
        public int CompanyId { get; set; }
        public string UserId { get; set; }

        /// <summary>
        /// Returns null unless the log type is TreeCreate and at least one changed object exists.
        /// </summary>
        public TreeViewModel ObjectForTreeCreate()
        {
            if (TreeLogType != TreeLogType.TreeCreate || !ChangedObjects.Any())
            {
                return null;
            }

            return JsonConvert.DeserializeObject<TreeViewModel>(JsonConvert.SerializeObject(ChangedObjects.FirstOrDefault()));
        }
        /// <summary>
        /// For example, a first object of [4, 9] yields a list of 4 and 9, and with no objects an
        /// empty list is returned.
        /// </summary>
        public List<int> ObjectForNodeIdList()
        {
            if (!ChangedObjects.Any())
            {
                return new List<int>();
            }

            return JsonConvert.DeserializeObject<List<int>>(JsonConvert.SerializeObject(ChangedObjects.FirstOrDefault()));
        }
        /// <summary>
        /// Returns 0 when there is no changed object; otherwise a first object of 12 gives 12, and
        /// JSON that is not a number makes Json.NET throw.
        /// </summary>
        public int ObjectForId()
        {
            if (!ChangedObjects.Any())
            {
                return 0;
            }

            return JsonConvert.DeserializeObject<int>(JsonConvert.SerializeObject(ChangedObjects.FirstOrDefault()));
        }
    }
}
