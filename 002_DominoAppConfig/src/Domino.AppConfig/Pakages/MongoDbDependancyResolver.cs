/*
 * Prepares the MongoDB BSON serializer before the NoSQL context is registered. Object-typed values
 * may be serialized when the default rules allow their type or when its full name starts with
 * "Domino.". Class maps are registered for five document-properties view models, and the context
 * is then registered as one shared instance.
 */
using Domino.AppConfig.Pakage;
using Domino.DataLayer.Context;
using Domino.DataLayer.Contracts;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;
using SimpleInjector;
using SimpleInjector.Packaging;

namespace Domino.AppConfig.Pakage
{
    public static class MongoDbConfig
    {
        public static void Config()
        {
            // MongoDB.Driver 2.19+ serializes an object-typed value (IDocumentProperties) only when its type is allowed: allow the project's own types
            BsonSerializer.TryRegisterSerializer(new ObjectSerializer(type => ObjectSerializer.DefaultAllowedTypes(type) || type.FullName.StartsWith("Domino.")));

            // Each class map is registered only when absent, because BsonClassMap throws if a type
            // is mapped twice; this lets Config run more than once.
            if (!BsonClassMap.IsClassMapRegistered(typeof(ViewModels.ComputationalDocumentProperties)))
            {
                BsonClassMap.RegisterClassMap<ViewModels.ComputationalDocumentProperties>();
            }

            if (!BsonClassMap.IsClassMapRegistered(typeof(ViewModels.ApportionmentDocumentProperties)))
            {
                BsonClassMap.RegisterClassMap<ViewModels.ApportionmentDocumentProperties>();
            }

            if (!BsonClassMap.IsClassMapRegistered(typeof(ViewModels.AggregationDocumentProprties)))
            {
                BsonClassMap.RegisterClassMap<ViewModels.AggregationDocumentProprties>();
            }

            if (!BsonClassMap.IsClassMapRegistered(typeof(ViewModels.ColumnDocumentProperties)))
            {
                BsonClassMap.RegisterClassMap<ViewModels.ColumnDocumentProperties>();
            }

            if (!BsonClassMap.IsClassMapRegistered(typeof(ViewModels.DeleteCostDocumentProperties)))
            {
                BsonClassMap.RegisterClassMap<ViewModels.DeleteCostDocumentProperties>();
            }
        }
    }

    public class MongoDbDependancyResolver : IPackage
    {
        public void RegisterServices(Container container)
        {
            // Runs before NoSqlContext can be resolved, so the serializer and mappings are in
            // place for its first read or write.
            MongoDbConfig.Config();

            container.Register(typeof(INoSqlContext), typeof(NoSqlContext), Lifestyle.Singleton);
        }
    }
}
