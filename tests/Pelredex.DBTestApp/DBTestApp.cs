/*
 * Exercises the DBAPI data store from an app: it declares contract types (Note with no key
 * attributes, Person with three keyed members, Entry saved under a database name) and calls each
 * plain and keyed save, get, update and remove method once. Every call runs inside Report, which
 * turns the returned value, or the exception thrown, into one trace line, so a failing call never
 * stops the jobs after it. The jobs run in order against the same stored data, so what each one
 * should return depends on what the jobs before it left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Pelredex.Attributes;
using Pelredex.DBService;
using Pelredex.DBService.DBAPIExtended.Interfaces;
using Pelredex.DBService.DBAPIObjects;
using Pelredex.DBService.DBAttributes;
using Pelredex.Graphics;

[assembly: PelredexUID("5ed5e4c8-56a1-458e-82da-2342ba2093ff")]

namespace Pelredex.DBTestApp
{
    [DBContract]
    public class Note
    {
        [DBMember]
        public string Text { get; set; }

        public override string ToString() => Text;
    }

    [DBContract]
    public class Person
    {
        [DBKey(1), DBMember]
        public int Id { get; set; }

        [DBKey(2), DBMember]
        public string Name { get; set; }

        [DBKey(3, false), DBMember]
        public string City { get; set; }

        public override string ToString() => Name + "/" + City;
    }

    [DBContract]
    public class Entry
    {
        [DBMember]
        public string Text { get; set; }
    }

    /// <summary>
    /// Another app type: its DBAPI has a controller of its own, which learns the types from the
    /// directory service.
    /// </summary>
    public class OtherApp
    {
    }

    /// <summary>
    /// An app that keeps its data with DBAPI. Each run first traces what earlier runs left; the
    /// first run then does each job once and traces its result as "DB job: result".
    /// </summary>
    [AppDescription("DB Test App")]
    public class DBTestApp : MExtendedThreadApp
    {
        protected override async Task MainOverride()
        {
            // One object serves both kinds of call: the plain ones through db and, through the
            // IExtendedDBAPI view in ext, the ones that name a key type and a key number.
            var db = new DBAPI<DBTestApp>(this);
            IExtendedDBAPI ext = db;
            // Traces how many assemblies named DBService are loaded in the app domain when the app
            // starts.
            Report("assemblies", () => AppDomain.CurrentDomain.GetAssemblies().Count(a => a.GetName().Name == "DBService"));
            // Shows what earlier runs left: all Notes, and the Person whose int key is 7, which
            // the "unique" job below saves.
            Report("kept", () => Text(db.GetAllObjects<Note>()) + " / " + Text(ext.GetObject<Person, int>(7)));

            // The jobs run only while no Note is stored. "remove all" empties the Notes, but "kept
            // saved" stores one again at the end, so if that data outlives the app, later runs
            // only trace "kept" and skip the jobs.
            if (db.GetAllObjects<Note>() == null)
            {
                Report("save", () => { int key = db.SaveObject(N("a")); return key + " " + db.GetObject<Note>(key); });
                Report("save many", () => Text(db.SaveObjects(new[] { N("b"), N("c") })));
                // Asks for keys 0 and 2 together, after "save" and "save many" have stored three
                // Notes.
                Report("get many", () => Text(db.GetObjects<Note>(new[] { 0, 2 })));
                Report("get all", () => Text(db.GetAllObjects<Note>()));
                Report("update", () => db.UpdateObject(new Relation<Note, int>(N("A"), 0)) + " " + db.GetObject<Note>(0));
                Report("update many", () => db.UpdateObjects(new[] { new Relation<Note, int>(N("B"), 1), new Relation<Note, int>(N("C"), 2) }) + " " + Text(db.GetAllObjects<Note>()));
                // Passes two Notes with no keys; the trace shows the returned relations and then
                // everything stored afterwards.
                Report("update all", () => Text(db.UpdateAllObjects(new[] { N("A"), N("D") })) + " / " + Text(db.GetAllObjects<Note>()));
                // Removes key 3 alone and then keys 1 and 2, tracing each result before listing
                // what is left.
                Report("remove", () => db.RemoveObject<Note>(3) + " " + db.RemoveObjects<Note>(new[] { 1, 2 }) + " " + Text(db.GetAllObjects<Note>()));
                Report("remove all", () => db.RemoveAllObjects<Note>() + " " + Text(db.GetAllObjects<Note>()));
                // Key 99 is never used, so this traces how a get and a remove behave for a key
                // that does not exist.
                Report("missing", () => Text(db.GetObject<Note>(99)) + " " + db.RemoveObject<Note>(99));
                // Both Entries go under the name "Archive" instead of the app's own store; the two
                // results are traced side by side.
                Report("save to db", () => db.SaveObject(new Entry { Text = "x" }, "Archive") + " " + db.SaveObject(new Entry { Text = "y" }, "Archive"));

                Report("ext save", () => ext.SaveObject(P(1, "Ann", "Oslo")) + " " + ext.SaveObjects(new[] { P(2, "Bob", "Oslo"), P(3, "Cid", "Rome") }));
                Report("ext get", () => Text(ext.GetObject<Person, int>(2)) + " " + Text(ext.GetObject<Person, string>("Cid", 2)) + " " + Text(ext.GetObject<Person, int, string>(1, "Ann")) + " " + Text(ext.GetObjects<Person, string>("Oslo", 3)));
                Report("ext get many", () => Text(ext.GetObjects<Person, int>(new[] { 1, 3 })) + " / " + Text(ext.GetAllObjects<Person, string>(2)));
                Report("keys", () => Text(ext.GetKeys<Person, int>()) + " " + ext.GetMaxKey<Person, int>() + " " + ext.KeyExists<Person, string>("Bob", 2) + " " + ext.KeyExists<Person, int>(9)
                    + " " + ext.KeyPairExists<Person, int, string>(1, "Ann") + " " + ext.KeyPairExists<Person, int, string>(1, "Bob"));
                Report("ext update", () => ext.UpdateObject(new Relation<Person, int>(P(2, "Bob", "Rome"), 2)) + " " + ext.UpdateObject<Person, int, string>(P(1, "Ann", "Rome"), 1, "Ann")
                    + " " + ext.UpdateObjects(new[] { new Relation<Person, string>(P(3, "Cid", "Pisa"), "Cid") }, 2) + " " + Text(ext.GetAllObjects<Person, int>()));
                Report("ext update all", () => ext.UpdateAllObjects<Person, int>(new[] { P(3, "Cid", "Oslo"), P(4, "Dan", "Oslo") }) + " " + Text(ext.GetAllObjects<Person, int>()));
                Report("ext remove", () => ext.RemoveObject<Person, int>(4) + " " + ext.RemoveObject<Person, int, string>(1, "Ann") + " " + ext.RemoveObjects<Person, string>("Rome", 3)
                    + " " + Text(ext.GetAllObjects<Person, int>()));
                Report("ext remove all", () => ext.RemoveObjects<Person, int>(new[] { 3 }) + " " + ext.RemoveAllObjects<Person>() + " " + Text(ext.GetAllObjects<Person, int>()));
                Report("ext missing", () => Text(ext.GetObject<Person, int>(99)) + " " + ext.RemoveObject<Person, int>(99));
                // Saves two Persons with the same Id 7 but different names, then checks whether
                // the second name can be found through key number 2.
                Report("unique", () => ext.SaveObject(P(7, "Eve", "Oslo")) + " " + ext.SaveObject(P(7, "Fay", "Oslo")) + " " + ext.KeyExists<Person, string>("Fay", 2));

                Report("kept saved", () => db.SaveObject(N("kept")));
                // A second DBAPI, typed for OtherApp but made with this app, reads Notes through
                // OtherApp's controller.
                Report("directory", () => Text(new DBAPI<OtherApp>(this).GetAllObjects<Note>()));
            }
            Trace("DB done");

            // MainOverride never returns: after the jobs, the app keeps awaiting Wait forever.
            while (true)
                await Wait();
        }

        private static Note N(string text) => new Note { Text = text };

        private static Person P(int id, string name, string city) => new Person { Id = id, Name = name, City = city };

        /// <summary>
        /// Writes each relation as "key=object" and joins them with spaces; for example a Note "A"
        /// under key 0 and a Note "B" under key 1 give "0=A 1=B". A null sequence gives "null".
        /// </summary>
        private static string Text<T, TKey>(IEnumerable<Relation<T, TKey>> relations) => relations == null ? "null" : string.Join(" ", relations.Select(r => r.KeyValue + "=" + r.Object));

        /// <summary>
        /// Plain sequences are joined with commas, using each item's ToString, so Notes "a" and "b"
        /// give "a,b".
        /// </summary>
        private static string Text<T>(IEnumerable<T> objs) => objs == null ? "null" : string.Join(",", objs);

        private static string Text(object obj) => obj == null ? "null" : obj.ToString();

        /// <summary>
        /// run() is typed object, so its result always goes through Text(object): null becomes
        /// "null". When run throws, the whole exception text, stack trace included, goes into the
        /// trace instead.
        /// </summary>
        private void Report(string job, Func<object> run)
        {
            string result;
            try
            {
                result = Text(run());
            }
            catch (Exception e)
            {
                result = e.ToString();
            }
            Trace("DB " + job + ": " + result);
        }
    }
}
