// Test double: INoSqlContext (005) in memory, standing in for NoSqlContext over MongoDB (DESIGN.md "Tests").
// Databases and collections are named as NoSqlContext names them ("<NoSqlDomainDataBase>-<periodId>" for the period
// overload). Documents are kept as BsonDocuments written with the collection's serializer; the filters, updates and
// aggregate pipelines the driver renders (Builders, lambdas, the LINQ provider behind AsQueryable) are evaluated here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Domino.CommonResource.Constants;
using Domino.DataLayer.Contracts;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using MongoDB.Driver.Search;

namespace Domino.Tests.Doubles
{
    /// <summary>
    /// Keeps each collection as a list of BsonDocuments in a dictionary keyed by
    /// "&lt;database&gt;.&lt;collection&gt;". Index definitions are kept under the collection's
    /// full name, in the same form. Collections handed out read and write these same lists, so
    /// every handle on one name shares data.
    /// </summary>
    public class InMemoryNoSqlContext : INoSqlContext
    {
        private readonly Dictionary<string, List<BsonDocument>> _collections = new Dictionary<string, List<BsonDocument>>();
        private readonly Dictionary<string, List<BsonDocument>> _indexes = new Dictionary<string, List<BsonDocument>>();

        public string DatabaseName { get; } = DataBaseInfo.GetDomainNoSqlDataBase();

        /// <summary>The stored documents of a collection (created empty when absent).</summary>
        public List<BsonDocument> Documents(string collectionName, string databaseName = null) => Named(_collections, (databaseName ?? DatabaseName) + "." + collectionName);

        /// <summary>
        /// The returned list is the live store, so a test can seed a period's collection or inspect
        /// it after a service call.
        /// </summary>
        public List<BsonDocument> Documents(string collectionName, int periodId) => Documents(collectionName, PeriodDatabase(periodId));

        internal List<BsonDocument> IndexList(string key) => Named(_indexes, key);

        private static List<BsonDocument> Named(Dictionary<string, List<BsonDocument>> store, string key)
        {
            // An absent name gets an empty list stored on first access, so merely reading a
            // collection registers it.
            if (!store.TryGetValue(key, out var list)) store[key] = list = new List<BsonDocument>();
            return list;
        }

        private string PeriodDatabase(int periodId) => $"{DatabaseName}-{periodId}";

        public IMongoCollection<T> Set<T>(string collectionName) where T : class => Set<T>(collectionName, DatabaseName);

        /// <summary>
        /// Each call builds a new collection object; all state stays in the context's lists.
        /// </summary>
        public IMongoCollection<T> Set<T>(string collectionName, string databaseName) where T : class
            => new InMemoryCollection<T>(this, databaseName, collectionName);

        public IMongoCollection<T> Set<T>(string collectionName, int periodId) where T : class => Set<T>(collectionName, PeriodDatabase(periodId));

        /// <summary>
        /// Removes the list for the name. A collection handle made earlier looks its list up again
        /// on each use, so it then sees a new empty list; indexes are kept.
        /// </summary>
        public void DropCollection(string collectionName) => _collections.Remove(DatabaseName + "." + collectionName);
        public void DropCollection(string collectionName, int periodId) => _collections.Remove(PeriodDatabase(periodId) + "." + collectionName);

        /// <summary>
        /// Nothing to release; data lives as long as this context object.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>
    /// Implements the driver's collection over the context's lists. Filters, sorts, projections,
    /// updates and pipelines are rendered to BsonDocuments with the collection's serializer, then
    /// evaluated by Bson.
    /// </summary>
    internal class InMemoryCollection<T> : MongoCollectionBase<T>
    {
        private readonly InMemoryNoSqlContext _context;
        /// <summary>
        /// Taken from the driver's global registry, so class maps and conventions registered there
        /// shape the stored documents.
        /// </summary>
        private readonly IBsonSerializer<T> _serializer = BsonSerializer.LookupSerializer<T>();

        public InMemoryCollection(InMemoryNoSqlContext context, string database, string name)
        {
            _context = context;
            CollectionNamespace = new CollectionNamespace(database, name);
            // Database answers only Client and DatabaseNamespace, and that Client answers only
            // Settings. Any other member call throws NotSupportedException through InterfaceProxy.
            Database = InterfaceProxy.Create<IMongoDatabase>(member =>
                member == "get_Client" ? InterfaceProxy.Create<IMongoClient>(m => m == "get_Settings" ? new MongoClientSettings() : null)
                : member == "get_DatabaseNamespace" ? (object)CollectionNamespace.DatabaseNamespace : null);
        }

        /// <summary>
        /// Looked up on every use, so a dropped and recreated collection is seen at once.
        /// </summary>
        private List<BsonDocument> Docs => _context.Documents(CollectionNamespace.CollectionName, CollectionNamespace.DatabaseNamespace.DatabaseName);
        /// <summary>
        /// Only FindSync's projection renders with renderForFind set.
        /// </summary>
        private RenderArgs<T> Args(bool forFind = false) => new RenderArgs<T>(_serializer, BsonSerializer.SerializerRegistry, renderForFind: forFind);
        private List<BsonDocument> Matching(FilterDefinition<T> filter)
        {
            // A null filter renders as an empty document, which matches every document.
            var rendered = filter?.Render(Args()) ?? new BsonDocument();
            // The result is a separate list, so callers may remove from Docs while walking it.
            return Docs.Where(d => Bson.Matches(d, rendered)).ToList();
        }

        public override CollectionNamespace CollectionNamespace { get; }
        public override IMongoDatabase Database { get; }
        public override IBsonSerializer<T> DocumentSerializer => _serializer;
        public override IMongoIndexManager<T> Indexes => new InMemoryIndexManager<T>(_context.IndexList(CollectionNamespace.FullName), this);
        public override IMongoSearchIndexManager SearchIndexes => throw new NotSupportedException("search indexes");
        public override MongoCollectionSettings Settings { get; } = new MongoCollectionSettings();

        #region [ Reads ]
        public override IAsyncCursor<TProjection> FindSync<TProjection>(FilterDefinition<T> filter, FindOptions<T, TProjection> options = null, CancellationToken cancellationToken = default)
        {
            // Steps run in the order filter, sort, skip, limit; a Limit of 0 or below takes
            // nothing away.
            IEnumerable<BsonDocument> docs = Matching(filter);
            if (options?.Sort != null) docs = Bson.Sort(docs, options.Sort.Render(Args()));
            if (options?.Skip != null) docs = docs.Skip(options.Skip.Value);
            if (options?.Limit != null && options.Limit.Value > 0) docs = docs.Take(options.Limit.Value);
            // Without a projection, documents are read back with the collection's own serializer,
            // and the cast requires TProjection to be T.
            IBsonSerializer<TProjection> serializer = options?.Projection == null ? (IBsonSerializer<TProjection>)_serializer : null;
            if (options?.Projection != null)
            {
                var projection = options.Projection.Render(Args(true));
                serializer = projection.ProjectionSerializer;
                // When the rendered projection has no Document, only its serializer changes how
                // the whole stored documents are read.
                if (projection.Document != null) docs = docs.Select(d => Bson.Project(d, projection.Document)).ToList();
            }
            // The whole result is returned as one ListCursor batch.
            return new ListCursor<TProjection>(docs.Select(d => Bson.Deserialize(serializer, d)).ToList());
        }

        public override Task<IAsyncCursor<TProjection>> FindAsync<TProjection>(FilterDefinition<T> filter, FindOptions<T, TProjection> options = null, CancellationToken cancellationToken = default)
            => Task.FromResult(FindSync(filter, options, cancellationToken));

        public override long CountDocuments(FilterDefinition<T> filter, CountOptions options = null, CancellationToken cancellationToken = default)
        {
            IEnumerable<BsonDocument> docs = Matching(filter);
            // The options carry long values, cast to int here.
            if (options?.Skip != null) docs = docs.Skip((int)options.Skip.Value);
            if (options?.Limit != null && options.Limit.Value > 0) docs = docs.Take((int)options.Limit.Value);
            return docs.LongCount();
        }

        public override long Count(FilterDefinition<T> filter, CountOptions options = null, CancellationToken cancellationToken = default) => CountDocuments(filter, options, cancellationToken);
        public override Task<long> CountAsync(FilterDefinition<T> filter, CountOptions options = null, CancellationToken cancellationToken = default) => Task.FromResult(Count(filter, options, cancellationToken));
        public override Task<long> CountDocumentsAsync(FilterDefinition<T> filter, CountOptions options = null, CancellationToken cancellationToken = default) => Task.FromResult(CountDocuments(filter, options, cancellationToken));
        /// <summary>
        /// An exact count of the stored documents.
        /// </summary>
        public override long EstimatedDocumentCount(EstimatedDocumentCountOptions options = null, CancellationToken cancellationToken = default) => Docs.Count;

        public override IAsyncCursor<TField> Distinct<TField>(FieldDefinition<T, TField> field, FilterDefinition<T> filter, DistinctOptions options = null, CancellationToken cancellationToken = default)
        {
            // Values are gathered through the rendered field path. Array values are unwound so
            // each element counts alone.
            var rendered = field.Render(Args());
            var values = new List<BsonValue>();
            // Duplicates are judged with Compare, so int 1 and double 1.0 count once, and
            // first-seen order is kept.
            foreach (var value in Matching(filter).SelectMany(d => Bson.Path(d, rendered.FieldName)).SelectMany(v => v.IsBsonArray ? v.AsBsonArray : new BsonArray { v }))
                if (!values.Any(v => Bson.Compare(v, value) == 0)) values.Add(value);
            // Each value is read back with the field's value serializer through a one-field
            // wrapper document.
            return new ListCursor<TField>(values.Select(v => Bson.DeserializeValue(rendered.ValueSerializer, v)).ToList());
        }

        public override Task<IAsyncCursor<TField>> DistinctAsync<TField>(FieldDefinition<T, TField> field, FilterDefinition<T> filter, DistinctOptions options = null, CancellationToken cancellationToken = default)
            => Task.FromResult(Distinct(field, filter, options, cancellationToken));

        public override IAsyncCursor<TResult> Aggregate<TResult>(PipelineDefinition<T, TResult> pipeline, AggregateOptions options = null, CancellationToken cancellationToken = default)
        {
            var rendered = pipeline.Render(Args());
            // Stages run over a copy of the stored list, so stages never add to or remove from the
            // collection itself.
            IEnumerable<BsonDocument> docs = Docs.ToList();
            foreach (var stage in rendered.Documents)
                docs = ReferenceEquals(stage, rendered.Documents.Last()) && stage.GetElement(0).Name == "$out" ? Out(docs, stage[0]) : Bson.Stage(docs, stage);
            // The pipeline's output serializer reads the final documents, so grouped or projected
            // shapes come back as TResult.
            return new ListCursor<TResult>(docs.Select(d => Bson.Deserialize(rendered.OutputSerializer, d)).ToList());
        }

        /// <summary>$out (only as the last stage, as the server has it): the pipeline's documents replace the named collection's ("coll" in this database, or { db, coll }); the cursor reads them back.</summary>
        private List<BsonDocument> Out(IEnumerable<BsonDocument> docs, BsonValue target)
        {
            // Earlier stages such as $match pass stored document objects through unchanged, so
            // deep clones keep the target independent of the source.
            var output = docs.Select(d => d.DeepClone().AsBsonDocument).ToList();
            var collection = _context.Documents(target.IsString ? target.AsString : target["coll"].AsString, target.IsString ? CollectionNamespace.DatabaseNamespace.DatabaseName : target["db"].AsString);
            // Clear then AddRange replaces the contents inside the existing list, so anyone
            // holding that list sees the new documents.
            collection.Clear();
            collection.AddRange(output);
            return output;
        }

        public override Task<IAsyncCursor<TResult>> AggregateAsync<TResult>(PipelineDefinition<T, TResult> pipeline, AggregateOptions options = null, CancellationToken cancellationToken = default)
            => Task.FromResult(Aggregate(pipeline, options, cancellationToken));
        #endregion

        #region [ Writes ]
        public override BulkWriteResult<T> BulkWrite(IEnumerable<WriteModel<T>> requests, BulkWriteOptions options = null, CancellationToken cancellationToken = default)
        {
            // Requests run one at a time in order, and the bulk options are not consulted. An
            // unsupported model type throws after earlier requests have already changed the data.
            var list = requests.ToList();
            long matched = 0, deleted = 0, inserted = 0, modified = 0;
            foreach (var request in list)
            {
                switch (request)
                {
                    case InsertOneModel<T> insert:
                        // Serialize may generate an id and write it back onto the passed object.
                        Docs.Add(Serialize(insert.Document, true));
                        inserted++;
                        break;
                    case DeleteOneModel<T> deleteOne:
                        // Count with a predicate both removes and counts. Matching returned a
                        // separate list, so removing from Docs does not disturb the enumeration.
                        deleted += Matching(deleteOne.Filter).Take(1).Count(d => Docs.Remove(d));
                        break;
                    case DeleteManyModel<T> deleteMany:
                        deleted += Matching(deleteMany.Filter).Count(d => Docs.Remove(d));
                        break;
                    case ReplaceOneModel<T> replace:
                        // Only the first match is replaced, in its stored position.
                        var old = Matching(replace.Filter).FirstOrDefault();
                        // The id generator runs only when nothing matched, that is when the
                        // replacement may be inserted.
                        var replacement = Serialize(replace.Replacement, old == null);
                        if (old != null)
                        {
                            // The replaced document keeps the old _id whatever the replacement
                            // object holds.
                            replacement["_id"] = old["_id"];
                            Docs[Docs.IndexOf(old)] = replacement;
                            matched++; modified++;
                        }
                        else if (replace.IsUpsert) { Docs.Add(replacement); inserted++; }
                        break;
                    case UpdateOneModel<T> updateOne:
                        Update(updateOne.Filter, updateOne.Update, updateOne.IsUpsert, true, ref matched, ref modified, ref inserted);
                        break;
                    case UpdateManyModel<T> updateMany:
                        Update(updateMany.Filter, updateMany.Update, updateMany.IsUpsert, false, ref matched, ref modified, ref inserted);
                        break;
                    default:
                        throw new NotSupportedException(request.GetType().Name);
                }
            }
            // Upserts are counted only in inserted; the upserts list is always empty.
            return new BulkWriteResult<T>.Acknowledged(list.Count, matched, deleted, inserted, modified, list, new List<BulkWriteUpsert>());
        }

        public override Task<BulkWriteResult<T>> BulkWriteAsync(IEnumerable<WriteModel<T>> requests, BulkWriteOptions options = null, CancellationToken cancellationToken = default)
            => Task.FromResult(BulkWrite(requests, options, cancellationToken));

        private void Update(FilterDefinition<T> filter, UpdateDefinition<T> update, bool upsert, bool one, ref long matched, ref long modified, ref long inserted)
        {
            // Each target is updated in place inside the stored list.
            var rendered = update.Render(Args());
            var targets = Matching(filter);
            // UpdateOne touches at most the first match in stored order.
            if (one) targets = targets.Take(1).ToList();
            foreach (var doc in targets)
            {
                var before = doc.DeepClone();
                Bson.Update(doc, rendered.AsBsonDocument);
                matched++;
                // modified counts only documents whose content changed, judged against a deep
                // clone taken before the update.
                if (!before.Equals(doc)) modified++;
            }
            if (targets.Count == 0 && upsert)
            {
                var doc = new BsonDocument();
                // An upsert seeds the new document from the filter's plain equality fields;
                // top-level operators and operator values are skipped. For example, filter {code:
                // "A", n: {$gt: 1}} with {$set: {v: 2}} inserts {_id, code: "A", v: 2}.
                foreach (var e in filter.Render(Args()).Where(e => !e.Name.StartsWith("$") && !(e.Value is BsonDocument vd && vd.ElementCount > 0 && vd.GetElement(0).Name.StartsWith("$"))))
                    Bson.Set(doc, e.Name, e.Value);
                Bson.Update(doc, rendered.AsBsonDocument);
                // A generated _id is placed first, ahead of the seeded fields.
                if (!doc.Contains("_id")) doc.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
                Docs.Add(doc);
                inserted++;
            }
        }

        private BsonDocument Serialize(T document, bool assignId)
        {
            // A new id is generated and set on the object itself only when assignId is set and the
            // serializer exposes an id generator that reports the current id as empty.
            if (assignId && _serializer is IBsonIdProvider ids && ids.GetDocumentId(document, out var id, out _, out var generator)
                && generator != null && generator.IsEmpty(id))
                ids.SetDocumentId(document, generator.GenerateId(this, document));
            var doc = new BsonDocument();
            using (var writer = new BsonDocumentWriter(doc))
                _serializer.Serialize(BsonSerializationContext.CreateRoot(writer), document);
            // A document whose serializer wrote no _id gets an ObjectId, so every stored document
            // has one.
            if (!doc.Contains("_id")) doc.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
            return doc;
        }
        #endregion

        #region [ Not used by the services ]
        public override Task<TProjection> FindOneAndDeleteAsync<TProjection>(FilterDefinition<T> filter, FindOneAndDeleteOptions<T, TProjection> options = null, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public override Task<TProjection> FindOneAndReplaceAsync<TProjection>(FilterDefinition<T> filter, T replacement, FindOneAndReplaceOptions<T, TProjection> options = null, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public override Task<TProjection> FindOneAndUpdateAsync<TProjection>(FilterDefinition<T> filter, UpdateDefinition<T> update, FindOneAndUpdateOptions<T, TProjection> options = null, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public override Task<IAsyncCursor<TResult>> MapReduceAsync<TResult>(BsonJavaScript map, BsonJavaScript reduce, MapReduceOptions<T, TResult> options = null, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public override IFilteredMongoCollection<TDerivedDocument> OfType<TDerivedDocument>() => throw new NotSupportedException();
        /// <summary>
        /// Read preferences and write concerns change nothing in memory, so the same collection is
        /// returned.
        /// </summary>
        public override IMongoCollection<T> WithReadPreference(ReadPreference readPreference) => this;
        public override IMongoCollection<T> WithWriteConcern(WriteConcern writeConcern) => this;
        #endregion
    }

    /// <summary>
    /// Keeps index definitions as {v, key, name} documents in the list the context holds per
    /// collection. No index is enforced or consulted by queries.
    /// </summary>
    internal class InMemoryIndexManager<T> : MongoIndexManagerBase<T>
    {
        private readonly List<BsonDocument> _indexes;
        private readonly IMongoCollection<T> _collection;

        public InMemoryIndexManager(List<BsonDocument> indexes, IMongoCollection<T> collection) { _indexes = indexes; _collection = collection; }

        public override CollectionNamespace CollectionNamespace => _collection.CollectionNamespace;
        public override IBsonSerializer<T> DocumentSerializer => _collection.DocumentSerializer;
        public override MongoCollectionSettings Settings => _collection.Settings;

        public override IEnumerable<string> CreateMany(IEnumerable<CreateIndexModel<T>> models, CreateManyIndexesOptions options, CancellationToken cancellationToken = default)
        {
            var names = new List<string>();
            foreach (var model in models)
            {
                var keys = model.Keys.Render(new RenderArgs<T>(DocumentSerializer, BsonSerializer.SerializerRegistry));
                // Without an explicit name, each key and its direction are joined. For example,
                // keys {code: 1, date: -1} give "code_1_date_-1".
                var name = model.Options?.Name ?? string.Join("_", keys.Elements.Select(e => e.Name + "_" + e.Value));
                // Creating an index under an existing name replaces that definition rather than
                // adding a second one.
                _indexes.RemoveAll(i => i["name"] == name);
                _indexes.Add(new BsonDocument { { "v", 2 }, { "key", keys }, { "name", name } });
                names.Add(name);
            }
            return names;
        }

        public override IEnumerable<string> CreateMany(IEnumerable<CreateIndexModel<T>> models, CancellationToken cancellationToken = default) => CreateMany(models, null, cancellationToken);
        public override Task<IEnumerable<string>> CreateManyAsync(IEnumerable<CreateIndexModel<T>> models, CreateManyIndexesOptions options, CancellationToken cancellationToken = default) => Task.FromResult(CreateMany(models, options, cancellationToken));
        /// <summary>
        /// Lists a copy, so dropping indexes does not change a cursor already returned.
        /// </summary>
        public override IAsyncCursor<BsonDocument> List(CancellationToken cancellationToken = default) => new ListCursor<BsonDocument>(_indexes.ToList());
        public override Task<IAsyncCursor<BsonDocument>> ListAsync(CancellationToken cancellationToken = default) => Task.FromResult(List(cancellationToken));
        public override Task DropAllAsync(CancellationToken cancellationToken = default) { _indexes.Clear(); return Task.CompletedTask; }
        public override Task DropOneAsync(string name, CancellationToken cancellationToken = default) { _indexes.RemoveAll(i => i["name"] == name); return Task.CompletedTask; }
    }

    /// <summary>One batch holding every result, as a cursor.</summary>
    internal class ListCursor<T> : IAsyncCursor<T>
    {
        /// <summary>
        /// MoveNext returns true once, then false.
        /// </summary>
        private readonly List<T> _items;
        private bool _moved;
        public ListCursor(List<T> items) { _items = items; }
        /// <summary>
        /// Null before the first MoveNext, then the whole list.
        /// </summary>
        public IEnumerable<T> Current => _moved ? _items : null;
        public bool MoveNext(CancellationToken cancellationToken = default) { if (_moved) return false; return _moved = true; }
        public Task<bool> MoveNextAsync(CancellationToken cancellationToken = default) => Task.FromResult(MoveNext(cancellationToken));
        public void Dispose() { }
    }

    /// <summary>Answers the few members of an interface the driver reads (IMongoDatabase.Client, IMongoClient.Settings).</summary>
    internal class InterfaceProxy : RealProxy
    {
        /// <summary>
        /// Maps a member name to its answer; property getters arrive as "get_" plus the property
        /// name.
        /// </summary>
        private readonly Func<string, object> _answer;
        private InterfaceProxy(Type type, Func<string, object> answer) : base(type) { _answer = answer; }
        public static TI Create<TI>(Func<string, object> answer) => (TI)new InterfaceProxy(typeof(TI), answer).GetTransparentProxy();

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            // Only the member name decides, not the arguments; a null answer throws
            // NotSupportedException naming the member.
            var value = _answer(call.MethodName) ?? throw new NotSupportedException(call.MethodName);
            return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
        }
    }

    /// <summary>The query language of MongoDB over BsonDocuments: filters, updates, aggregation stages and expressions.</summary>
    internal static class Bson
    {
        /// <summary>
        /// Reads a whole document back through a serializer.
        /// </summary>
        public static TV Deserialize<TV>(IBsonSerializer<TV> serializer, BsonDocument doc)
        {
            using (var reader = new BsonDocumentReader(doc))
                return serializer.Deserialize(BsonDeserializationContext.CreateRoot(reader));
        }

        public static TV DeserializeValue<TV>(IBsonSerializer<TV> serializer, BsonValue value)
        {
            // A value serializer needs a reader positioned on a value, so the value is wrapped as
            // field "v" and the reader is moved past the document start and the name.
            using (var reader = new BsonDocumentReader(new BsonDocument("v", value)))
            {
                reader.ReadStartDocument();
                reader.ReadName();
                return serializer.Deserialize(BsonDeserializationContext.CreateRoot(reader));
            }
        }

        #region [ Paths ]
        /// <summary>The values a dotted path reaches, arrays' elements followed as MongoDB does.</summary>
        public static List<BsonValue> Path(BsonValue value, string path)
        {
            // Paths are split on dots and walked from the root; the list is empty when nothing is
            // reached.
            var found = new List<BsonValue>();
            Walk(value, path.Split('.'), 0, found);
            return found;
        }

        private static void Walk(BsonValue value, string[] parts, int i, List<BsonValue> found)
        {
            // Each completed path adds one value; a path ending on an array adds the array itself,
            // and callers flatten it as needed.
            if (i == parts.Length) { found.Add(value); return; }
            if (value is BsonDocument doc)
            {
                if (doc.TryGetValue(parts[i], out var next)) Walk(next, parts, i + 1, found);
            }
            else if (value is BsonArray array)
            {
                // A numeric part picks one element. Any other part is looked for in each embedded
                // document at the same depth, so "lines.code" over [{code: 1}, {code: 2}] yields 1
                // and 2. Scalars in the array are skipped.
                if (int.TryParse(parts[i], out var index)) { if (index < array.Count) Walk(array[index], parts, i + 1, found); }
                else foreach (var item in array.OfType<BsonDocument>()) Walk(item, parts, i, found);
            }
        }

        /// <summary>A field path's value as expressions see it (arrays on the way give arrays), or null when missing.</summary>
        private static BsonValue Get(BsonValue value, string path) => Field(value, path.Split('.'), 0);

        private static BsonValue Field(BsonValue value, string[] parts, int i)
        {
            if (i == parts.Length) return value;
            // Unlike Walk, a missing field gives null, and a path through an array gives one array
            // of the values found: "lines.code" gives [1, 2].
            if (value is BsonDocument doc) return doc.TryGetValue(parts[i], out var next) ? Field(next, parts, i + 1) : null;
            if (value is BsonArray array) return int.TryParse(parts[i], out var index) ? (index < array.Count ? Field(array[index], parts, i + 1) : null)
                : new BsonArray(array.Select(item => Field(item, parts, i)).Where(v => v != null));
            return null;
        }

        public static void Set(BsonDocument doc, string path, BsonValue value)
        {
            var parts = path.Split('.');
            BsonValue current = doc;
            for (var i = 0; i < parts.Length - 1; i++)
            {
                // A numeric part inside an array picks that existing element; an index out of
                // range throws.
                if (current is BsonArray arr) { current = arr[int.Parse(parts[i])]; continue; }
                var d = current.AsBsonDocument;
                // Missing or null intermediate fields become empty documents; a scalar in the way
                // makes AsBsonDocument throw.
                if (!d.Contains(parts[i]) || d[parts[i]].IsBsonNull) d[parts[i]] = new BsonDocument();
                current = d[parts[i]];
            }
            // The last part may replace an array element by index or write a document field.
            if (current is BsonArray target) target[int.Parse(parts.Last())] = value;
            else current.AsBsonDocument[parts.Last()] = value;
        }

        private static void Unset(BsonDocument doc, string path)
        {
            var dot = path.LastIndexOf('.');
            // Only the final field is removed from its parent; a missing parent, or one that is
            // not a document, leaves the document unchanged.
            var parent = dot < 0 ? doc : Get(doc, path.Substring(0, dot)) as BsonDocument;
            parent?.Remove(path.Substring(dot + 1));
        }
        #endregion

        #region [ Filters ]
        /// <summary>
        /// Top-level elements are ANDed, and each must hold for the document to match.
        /// </summary>
        public static bool Matches(BsonDocument doc, BsonDocument filter)
        {
            foreach (var e in filter)
            {
                switch (e.Name)
                {
                    // $and needs every subfilter, $or at least one, and $expr a truthy expression;
                    // any other name is a field path.
                    case "$and": if (!e.Value.AsBsonArray.All(f => Matches(doc, f.AsBsonDocument))) return false; break;
                    case "$or": if (!e.Value.AsBsonArray.Any(f => Matches(doc, f.AsBsonDocument))) return false; break;
                    case "$expr": if (!Truthy(Eval(doc, e.Value))) return false; break;
                    default:
                        var values = Path(doc, e.Name);
                        // An operator document is tested operator by operator; any other value,
                        // including a plain embedded document, is matched by equality.
                        if (!(IsOperatorDocument(e.Value) ? MatchesOperators(values, e.Value.AsBsonDocument) : EqualsAny(values, e.Value))) return false;
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Only the first element's name is checked.
        /// </summary>
        private static bool IsOperatorDocument(BsonValue v) => v is BsonDocument d && d.ElementCount > 0 && d.GetElement(0).Name.StartsWith("$");

        /// <summary>
        /// Adds the elements of array values to the values themselves, so tags ["a", "b"] matches
        /// both {tags: "a"} and the whole array.
        /// </summary>
        private static IEnumerable<BsonValue> Flatten(List<BsonValue> values) => values.Concat(values.OfType<BsonArray>().SelectMany(a => a));

        private static bool EqualsAny(List<BsonValue> values, BsonValue target)
        {
            // A regex target tests string values only.
            if (target is BsonRegularExpression regex) return Flatten(values).Any(v => v.IsString && regex.ToRegex().IsMatch(v.AsString));
            // A null target matches a missing field here, and a stored null through Compare below.
            if (target.IsBsonNull && values.Count == 0) return true;
            return Flatten(values).Any(v => Compare(v, target) == 0);
        }

        /// <summary>
        /// Each operator is checked separately against all values, so on an array {$gt: 1, $lt: 5}
        /// may be met by different elements.
        /// </summary>
        private static bool MatchesOperators(List<BsonValue> values, BsonDocument ops)
        {
            foreach (var op in ops)
            {
                bool ok;
                switch (op.Name)
                {
                    case "$eq": ok = EqualsAny(values, op.Value); break;
                    case "$ne": ok = !EqualsAny(values, op.Value); break;
                    case "$in": ok = op.Value.AsBsonArray.Any(v => EqualsAny(values, v)); break;
                    case "$nin": ok = !op.Value.AsBsonArray.Any(v => EqualsAny(values, v)); break;
                    // Range operators compare only values of the same kind, any two numbers or two
                    // values of one BSON type, so {$gt: 5} never matches the string "9".
                    case "$gt": ok = Flatten(values).Any(v => SameKind(v, op.Value) && Compare(v, op.Value) > 0); break;
                    case "$gte": ok = Flatten(values).Any(v => SameKind(v, op.Value) && Compare(v, op.Value) >= 0); break;
                    case "$lt": ok = Flatten(values).Any(v => SameKind(v, op.Value) && Compare(v, op.Value) < 0); break;
                    case "$lte": ok = Flatten(values).Any(v => SameKind(v, op.Value) && Compare(v, op.Value) <= 0); break;
                    // $exists asks whether the path reached any value, so a stored null counts as
                    // existing.
                    case "$exists": ok = (values.Count > 0) == op.Value.ToBoolean(); break;
                    case "$not": ok = !(IsOperatorDocument(op.Value) ? MatchesOperators(values, op.Value.AsBsonDocument) : EqualsAny(values, op.Value)); break;
                    // Only a value that is itself an array of exactly that length matches.
                    case "$size": ok = values.OfType<BsonArray>().Any(a => a.Count == op.Value.ToInt32()); break;
                    case "$regex":
                        // A string pattern takes its flags from a sibling $options, which on its
                        // own always passes.
                        var regex = op.Value is BsonRegularExpression r ? r.ToRegex() : new Regex(op.Value.AsString, Options(ops.GetValue("$options", "").AsString));
                        ok = Flatten(values).Any(v => v.IsString && regex.IsMatch(v.AsString));
                        break;
                    case "$options": ok = true; break;
                    default: throw new NotSupportedException("filter operator " + op.Name);
                }
                if (!ok) return false;
            }
            return true;
        }

        /// <summary>
        /// Only the i, m and s flags are mapped; other letters are ignored.
        /// </summary>
        private static RegexOptions Options(string options) =>
            (options.Contains('i') ? RegexOptions.IgnoreCase : 0) | (options.Contains('m') ? RegexOptions.Multiline : 0) | (options.Contains('s') ? RegexOptions.Singleline : 0);

        private static bool SameKind(BsonValue a, BsonValue b) => a.IsNumeric == b.IsNumeric && (a.IsNumeric || a.BsonType == b.BsonType);

        /// <summary>
        /// A null sorts below any value, and two nulls are equal.
        /// </summary>
        public static int Compare(BsonValue a, BsonValue b)
        {
            if (a == null || b == null) return (a == null ? 0 : 1) - (b == null ? 0 : 1);
            // Numbers of different BSON types compare by decimal value, so int 2 equals double
            // 2.0; other pairs use BsonValue's own CompareTo.
            if (a.IsNumeric && b.IsNumeric) return a.ToDecimal().CompareTo(b.ToDecimal());
            return a.CompareTo(b);
        }
        #endregion

        #region [ Updates ]
        public static void Update(BsonDocument doc, BsonDocument update)
        {
            // An update with no operators is a replacement. The document is emptied in place and
            // refilled with its old _id first, then the new fields; any _id in the replacement is
            // ignored.
            if (!IsOperatorDocument(update))
            {
                var id = doc.GetValue("_id", BsonNull.Value);
                doc.Clear();
                doc.Add("_id", id).AddRange(update.Where(e => e.Name != "_id"));
                return;
            }
            foreach (var op in update)
                foreach (var e in op.Value.AsBsonDocument)
                {
                    // Read before the change, for $inc, $push and $pull.
                    var current = Get(doc, e.Name);
                    switch (op.Name)
                    {
                        // Both write through Set, which creates missing parent documents.
                        case "$set": case "$setOnInsert": Set(doc, e.Name, e.Value); break;
                        case "$unset": Unset(doc, e.Name); break;
                        // A missing field starts from 0, so {$inc: {n: 2}} on {} gives n as int 2.
                        case "$inc": Set(doc, e.Name, Arithmetic("$add", current ?? 0, e.Value)); break;
                        case "$push":
                            // Items are appended to the existing array in place, or to a new one
                            // when the field is missing.
                            var array = current as BsonArray ?? new BsonArray();
                            // {$each: [...]} appends each of its items; any other value is
                            // appended as one item.
                            var items = e.Value is BsonDocument each && each.Contains("$each") ? each["$each"].AsBsonArray : new BsonArray { e.Value };
                            foreach (var item in items) array.Add(item);
                            Set(doc, e.Name, array);
                            break;
                        case "$pull":
                            // A field that is not an array is left alone.
                            if (!(current is BsonArray from)) break;
                            // An operator document tests each item, and a plain document matches
                            // embedded documents as a filter. Any other value removes the items
                            // equal to it under Compare.
                            var remove = from.Where(item => IsOperatorDocument(e.Value) ? MatchesOperators(new List<BsonValue> { item }, e.Value.AsBsonDocument)
                                : e.Value is BsonDocument cond && item is BsonDocument d ? Matches(d, cond) : Compare(item, e.Value) == 0).ToList();
                            remove.ForEach(item => from.Remove(item));
                            break;
                        default: throw new NotSupportedException("update operator " + op.Name);
                    }
                }
        }
        #endregion

        #region [ Aggregation ]
        /// <summary>
        /// Each stage is evaluated eagerly into a list, so later stages and $out see a fixed
        /// result.
        /// </summary>
        public static IEnumerable<BsonDocument> Stage(IEnumerable<BsonDocument> docs, BsonDocument stage)
        {
            var spec = stage.GetElement(0).Value;
            switch (stage.GetElement(0).Name)
            {
                case "$match": return docs.Where(d => Matches(d, spec.AsBsonDocument)).ToList();
                case "$project": return docs.Select(d => Project(d, spec.AsBsonDocument)).ToList();
                case "$addFields":
                case "$set":
                    return docs.Select(d =>
                    {
                        // Expressions are evaluated against the original document, so fields added
                        // in one stage cannot see each other; the copy leaves the input untouched.
                        var copy = d.DeepClone().AsBsonDocument;
                        foreach (var e in spec.AsBsonDocument) Set(copy, e.Name, Eval(d, e.Value));
                        return copy;
                    }).ToList();
                case "$sort": return Sort(docs, spec.AsBsonDocument).ToList();
                case "$skip": return docs.Skip(spec.ToInt32()).ToList();
                case "$limit": return docs.Take(spec.ToInt32()).ToList();
                // Produces one document {name: count}, with 0 when no input remains.
                case "$count": return new List<BsonDocument> { new BsonDocument(spec.AsString, docs.Count()) };
                case "$group": return Group(docs, spec.AsBsonDocument);
                default: throw new NotSupportedException("aggregate stage " + stage.GetElement(0).Name);
            }
        }

        public static IEnumerable<BsonDocument> Sort(IEnumerable<BsonDocument> docs, BsonDocument spec)
        {
            var list = docs.ToList();
            var keyed = list.Select((d, i) => new { d, i }).ToList();
            keyed.Sort((x, y) =>
            {
                foreach (var e in spec)
                {
                    // Missing fields sort as null, the lowest value, and a negative direction
                    // flips the comparison.
                    var c = Compare(Get(x.d, e.Name) ?? BsonNull.Value, Get(y.d, e.Name) ?? BsonNull.Value) * (e.Value.ToInt32() < 0 ? -1 : 1);
                    if (c != 0) return c;
                }
                // Ties fall back to input position, so the sort keeps equal documents in their
                // original order.
                return x.i.CompareTo(y.i);
            });
            return keyed.Select(k => k.d);
        }

        public static BsonDocument Project(BsonDocument doc, BsonDocument spec)
        {
            // A flag is a number or a boolean.
            bool IsFlag(BsonValue v) => (v.IsNumeric || v.IsBoolean) && !(v is BsonDocument);
            // Fields set to 0 or false are exclusions. Every other field except _id is an
            // inclusion or a computed field.
            var inclusions = spec.Where(e => e.Name != "_id" && !(IsFlag(e.Value) && !e.Value.ToBoolean())).ToList();
            var result = new BsonDocument();
            if (inclusions.Count == 0)
            {
                // With no inclusions, the document is copied minus the excluded fields, so
                // {secret: 0} removes just secret.
                result = doc.DeepClone().AsBsonDocument;
                foreach (var e in spec.Where(e => IsFlag(e.Value) && !e.Value.ToBoolean())) Unset(result, e.Name);
                return result;
            }
            // In inclusion mode _id is kept unless set to 0 or false, and an expression for _id
            // computes it. For example, {code: 1} on {_id: 5, code: "A", n: 2} gives {_id: 5,
            // code: "A"}.
            if (!spec.Contains("_id") || (IsFlag(spec["_id"]) && spec["_id"].ToBoolean())) { if (doc.Contains("_id")) result["_id"] = doc["_id"]; }
            else if (!IsFlag(spec["_id"])) result["_id"] = Eval(doc, spec["_id"]);
            foreach (var e in inclusions)
            {
                // A flag copies the field's value as Get sees it; any other value is evaluated as
                // an expression.
                var value = IsFlag(e.Value) ? Get(doc, e.Name) : Eval(doc, e.Value);
                // A missing result is left out rather than written as null.
                if (value != null) Set(result, e.Name, value);
            }
            return result;
        }

        private static List<BsonDocument> Group(IEnumerable<BsonDocument> docs, BsonDocument spec)
        {
            var groups = new List<Tuple<BsonValue, List<BsonDocument>>>();
            foreach (var d in docs)
            {
                // A missing key groups under null.
                var key = Eval(d, spec["_id"]) ?? BsonNull.Value;
                // Groups keep first-seen order, and keys are matched with Compare, so 1 and 1.0
                // fall in one group.
                var group = groups.FirstOrDefault(g => Compare(g.Item1, key) == 0);
                if (group == null) groups.Add(group = Tuple.Create(key, new List<BsonDocument>()));
                group.Item2.Add(d);
            }
            return groups.Select(g =>
            {
                var result = new BsonDocument("_id", g.Item1);
                foreach (var e in spec.Where(e => e.Name != "_id"))
                {
                    // Each output field holds one accumulator, such as total: {$sum: "$amount"},
                    // evaluated for every document in the group.
                    var acc = e.Value.AsBsonDocument.GetElement(0);
                    var values = g.Item2.Select(d => Eval(d, acc.Value)).ToList();
                    result[e.Name] = Accumulate(acc.Name, values);
                }
                return result;
            }).ToList();
        }

        private static BsonValue Accumulate(string op, List<BsonValue> values)
        {
            // $sum, $avg, $min and $max skip null and missing values; $first, $last and $push keep
            // them as null.
            var present = values.Where(v => v != null && !v.IsBsonNull).ToList();
            switch (op)
            {
                // Only numbers are added, starting from int 0, so an all-int group stays int until
                // it overflows to long. [1, 2.5] gives 3.5 and an empty group gives 0.
                case "$sum": return present.Where(v => v.IsNumeric).Aggregate((BsonValue)0, (a, v) => Arithmetic("$add", a, v));
                // The result is a double, or null when there are no numbers.
                case "$avg": return present.Count(v => v.IsNumeric) == 0 ? (BsonValue)BsonNull.Value : present.Where(v => v.IsNumeric).Average(v => v.ToDouble());
                // $min and $max order values with Compare and give null when none are present.
                case "$min": return present.Count == 0 ? BsonNull.Value : present.OrderBy(v => v, Comparer<BsonValue>.Create(Compare)).First();
                case "$max": return present.Count == 0 ? BsonNull.Value : present.OrderBy(v => v, Comparer<BsonValue>.Create(Compare)).Last();
                case "$first": return values.FirstOrDefault() ?? BsonNull.Value;
                case "$last": return values.LastOrDefault() ?? BsonNull.Value;
                case "$push": return new BsonArray(values.Select(v => v ?? BsonNull.Value));
                // Counts every value, nulls included.
                case "$count": return values.Count;
                default: throw new NotSupportedException("accumulator " + op);
            }
        }
        #endregion

        #region [ Expressions ]
        /// <summary>
        /// Missing, null, false and numeric zero are falsy; everything else, including empty
        /// strings and empty arrays, is truthy.
        /// </summary>
        public static bool Truthy(BsonValue v) => v != null && !v.IsBsonNull && !(v.IsBoolean && !v.AsBoolean) && !(v.IsNumeric && v.ToDouble() == 0);

        private static BsonValue Arithmetic(string op, BsonValue a, BsonValue b)
        {
            // A null or missing operand makes the result null.
            if (a == null || b == null || a.IsBsonNull || b.IsBsonNull) return BsonNull.Value;
            // A date plus a number adds that many milliseconds.
            if (a.IsValidDateTime && op == "$add") return new BsonDateTime(a.ToUniversalTime().AddMilliseconds(b.ToDouble()));
            // $divide always yields a double.
            if (op == "$divide") return a.ToDouble() / b.ToDouble();
            // A double or decimal operand makes the operation run in double, returned as
            // Decimal128 when either operand was decimal.
            if (a.IsDecimal128 || b.IsDecimal128 || a.IsDouble || b.IsDouble)
            {
                var x = a.ToDouble(); var y = b.ToDouble();
                var r = op == "$add" ? x + y : op == "$subtract" ? x - y : x * y;
                return a.IsDecimal128 || b.IsDecimal128 ? (BsonValue)new BsonDecimal128((decimal)r) : r;
            }
            var l = op == "$add" ? a.ToInt64() + b.ToInt64() : op == "$subtract" ? a.ToInt64() - b.ToInt64() : a.ToInt64() * b.ToInt64();
            // Integers compute in long and narrow to int only when both were int and the result
            // fits, so int 2147483647 + int 1 gives long 2147483648.
            return a.IsInt64 || b.IsInt64 || l > int.MaxValue || l < int.MinValue ? (BsonValue)l : (int)l;
        }

        public static BsonValue Eval(BsonDocument doc, BsonValue expr)
        {
            // A string starting with "$" is a field path read with Get, and a missing field gives
            // C# null.
            if (expr is BsonString s && s.Value.StartsWith("$"))
            {
                if (s.Value == "$") throw new NotSupportedException("'$' by itself is not a valid FieldPath");
                if (!s.Value.StartsWith("$$")) return Get(doc, s.Value.Substring(1));
                var name = s.Value.Substring(2).Split(new[] { '.' }, 2);
                // "$$ROOT" and "$$CURRENT" name the whole document, optionally followed by a path
                // after a dot; any other variable gives null.
                var root = name[0] == "ROOT" || name[0] == "CURRENT" ? doc : null;
                return name.Length == 1 || root == null ? root : Get(root, name[1]);
            }
            // Elements are evaluated one by one, a missing value becoming null.
            if (expr is BsonArray array) return new BsonArray(array.Select(i => Eval(doc, i) ?? BsonNull.Value));
            if (!(expr is BsonDocument d)) return expr;
            // A document without operators is an object literal: each field is evaluated, and
            // missing results are left out.
            if (!IsOperatorDocument(d))
            {
                var result = new BsonDocument();
                foreach (var e in d) { var value = Eval(doc, e.Value); if (value != null) result[e.Name] = value; }
                return result;
            }
            var op = d.GetElement(0);
            // Returns its value without evaluating it.
            if (op.Name == "$literal") return op.Value;
            // A single non-array argument becomes a one-item list, so {$not: "$x"} and {$not:
            // ["$x"]} behave alike.
            var args = op.Value is BsonArray list ? list.ToList() : new List<BsonValue> { op.Value };
            // Re-evaluates on each call, and a missing value becomes null so comparisons treat
            // missing as null.
            BsonValue Arg(int i) => Eval(doc, args[i]) ?? BsonNull.Value;
            switch (op.Name)
            {
                case "$eq": return Compare(Arg(0), Arg(1)) == 0;
                case "$ne": return Compare(Arg(0), Arg(1)) != 0;
                case "$gt": return Compare(Arg(0), Arg(1)) > 0;
                case "$gte": return Compare(Arg(0), Arg(1)) >= 0;
                case "$lt": return Compare(Arg(0), Arg(1)) < 0;
                case "$lte": return Compare(Arg(0), Arg(1)) <= 0;
                case "$and": return args.All(a => Truthy(Eval(doc, a)));
                case "$or": return args.Any(a => Truthy(Eval(doc, a)));
                case "$not": return !Truthy(Arg(0));
                // The second argument must evaluate to an array.
                case "$in": return Arg(1).AsBsonArray.Any(i => Compare(i, Arg(0)) == 0);
                // Returns the first argument that is neither missing nor null, or null.
                case "$ifNull": return args.Select(a => Eval(doc, a)).FirstOrDefault(a => a != null && !a.IsBsonNull) ?? BsonNull.Value;
                case "$cond":
                    // Takes both forms, {if, then, else} or [if, then, else]; only the chosen
                    // branch is evaluated.
                    var c = op.Value is BsonDocument cd ? new[] { cd["if"], cd["then"], cd["else"] } : args.ToArray();
                    return Eval(doc, Truthy(Eval(doc, c[0])) ? c[1] : c[2]) ?? BsonNull.Value;
                case "$add": case "$subtract": case "$multiply": case "$divide":
                    // Folds left from the first argument, so {$subtract: [10, 3, 2]} gives 5.
                    return args.Skip(1).Select(a => Eval(doc, a) ?? BsonNull.Value).Aggregate(Arg(0), (a, b) => Arithmetic(op.Name, a, b));
                case "$sum": case "$max": case "$min": case "$avg":
                    // With one argument that evaluates to an array, the accumulator runs over its
                    // elements, as in {$sum: "$lines.amount"}; otherwise it runs over the listed
                    // arguments.
                    var items = args.Count == 1 && Arg(0) is BsonArray inner ? inner.ToList() : args.Select(a => Eval(doc, a)).ToList();
                    return Accumulate(op.Name, items);
                // Any null argument makes the result null; a non-string argument makes AsString
                // throw.
                case "$concat": return args.Any(a => Arg(args.IndexOf(a)).IsBsonNull) ? (BsonValue)BsonNull.Value : string.Concat(args.Select((a, i) => Arg(i).AsString));
                // Null becomes an empty string; other values are lowered as their ToString text.
                case "$toLower": return Arg(0).IsBsonNull ? "" : Arg(0).ToString().ToLowerInvariant();
                // Strings pass through; other values use BsonValue.ToString.
                case "$toString": return Arg(0).IsBsonNull ? (BsonValue)BsonNull.Value : Arg(0).IsString ? Arg(0) : Arg(0).ToString();
                // Gives the ordinal position, or -1 when the text is absent.
                case "$indexOfCP": return Arg(0).IsBsonNull ? (BsonValue)BsonNull.Value : Arg(0).AsString.IndexOf(Arg(1).AsString, StringComparison.Ordinal);
                // The argument must evaluate to an array.
                case "$size": return Arg(0).AsBsonArray.Count;
                default: throw new NotSupportedException("expression operator " + op.Name);
            }
        }
        #endregion
    }
}
