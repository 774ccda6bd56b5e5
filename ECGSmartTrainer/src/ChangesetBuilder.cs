/*
 * Records which JSON-mapped public properties of an object change between two points and stores
 * them as a changeset. Start snapshots each property carrying JsonPropertyAttribute as a JSON
 * string keyed by its JSON name. Commit serializes the same properties again, keeps those whose
 * string differs or whose CLR name is forced, and saves the result through Repository. Start must
 * run before Commit on the same instance, because Commit reads the stored item and snapshot.
 */
using System.Linq;
using Newtonsoft.Json;
using System.Reflection;
using System.Collections.Generic;
using System;

namespace ECGSmartTrainer
{
    public class ChangesetBuilder
    {
        private object item;
        private Dictionary<string, string> propsBefore;

        public ChangesetBuilder()
        {

        }

        public void Start(object item)
        {
            this.item = item;
            var jsonProps = item.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).
                Where(prop => Attribute.IsDefined(prop, typeof(JsonPropertyAttribute)));

            propsBefore = new Dictionary<string, string>();

            foreach (PropertyInfo prop in jsonProps)
            {
                string name = prop.GetCustomAttribute<JsonPropertyAttribute>().PropertyName;
                object val = prop.GetValue(item);
                if(prop.PropertyType == typeof(DateTime?) && val != null)
                {
                    // Nullable dates get Unspecified kind before serializing, so the snapshot and
                    // the later value compare by clock time only and a change of Kind alone is not
                    // seen as an edit.
                    val = DateTime.SpecifyKind(((DateTime?)val).Value, DateTimeKind.Unspecified);
                }
                propsBefore[name] = JsonConvert.ToString(val);
            }
        }

        public Changeset Commit(int objectId, string objectGuid, string overrideApiKey, List<string> forceNames = null)
        {
            Changeset changeset = new Changeset();

            Type itemType = item.GetType();
            var jsonProps = itemType.GetProperties(BindingFlags.Instance | BindingFlags.Public).
                Where(prop => Attribute.IsDefined(prop, typeof(JsonPropertyAttribute)));

            foreach (var prop in jsonProps)
            {
                var customAttrib = Attribute.GetCustomAttribute(prop, typeof(APIUsageAttribute));

                // Properties whose APIUsageAttribute does not allow the current server API version
                // are left out, even when changed or forced.
                if (customAttrib != null && !ApiContractResolver.ShouldSerializeWithVersion(customAttrib as APIUsageAttribute, Course.ServerApiVersion))
                {
                    continue;
                }

                object valAfter = prop.GetValue(item);

                if (prop.PropertyType == typeof(DateTime?) && valAfter != null)
                {
                    valAfter = DateTime.SpecifyKind(((DateTime?)valAfter).Value, DateTimeKind.Unspecified);
                }

                string jsonValAfter = JsonConvert.ToString(valAfter);

                string name = prop.GetCustomAttribute<JsonPropertyAttribute>().PropertyName;
                // forceNames holds CLR property names, not JSON names; for example, passing
                // "Status" sends that property even when its value is unchanged.
                if ((forceNames?.Contains(prop.Name) == true) || (propsBefore[name] != jsonValAfter))
                {
                    changeset.Changes.Add(new Change(name, jsonValAfter));
                }
            }

            // An empty changeset is returned with no class, ids or key set and is not saved, so
            // callers can test Changes.Count.
            if (changeset.Changes.Count == 0)
            {
                return new Changeset();
            }
            changeset.ClassType = itemType.Name;
            changeset.ObjectId = objectId;
            changeset.ObjectGuid = objectGuid;
            changeset.APIKey = overrideApiKey;

            Repository.SaveChangeset(changeset);
            return changeset;
        }
    }
}
