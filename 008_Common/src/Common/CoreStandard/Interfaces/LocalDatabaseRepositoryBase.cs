/*
 * Maps one SQLite table to the element type and offers read, insert, update and delete calls on
 * it. The constructor gets the connection from the Xamarin.Forms DependencyService, looks in
 * sqlite_master for a table named after the type, and creates it if none is found. Each method
 * checks Database for null: with no connection, reads give an empty list or default, writes do
 * nothing, and int results are 0.
 */
using Common.CoreStandard.Helpers;
using System.Collections.Generic;
using Xamarin.Forms;
using global::SQLite;

namespace Common.CoreStandard.Interfaces
{
    public class LocalDatabaseRepositoryBase<TElement, TKey> : ILocalDatabaseRepository<TElement, TKey>
        where TElement : new()
    {
        protected SQLiteConnection Database { get; }

        public LocalDatabaseRepositoryBase()
        {
            // With no ISqLite implementation registered this is null, so the constructor returns
            // early and Database stays null for the object's lifetime.
            var database = DependencyService.Get<ISqLite>();

            var typeElement = typeof(TElement).Name;
            // The type name is bound to the parameter; when no row matches, the scalar result is
            // null or empty and the table gets created.
            string elementTableName = "SELECT name FROM sqlite_master WHERE type='table' AND name=?";

            if (database == null)
                return;

            Database = database.Connection;

            var isExistTable = Database?.CreateCommand(elementTableName, typeElement)?.ExecuteScalar<string>();

            if (string.IsNullOrEmpty(isExistTable))
            {
                Database?.CreateTable<TElement>();
            }
        }

        /// <summary>
        /// Метод удаления таблицы SQLite
        /// </summary>
        public void DropTable()
        {
            Database?.DropTable<TElement>();
        }

        public IEnumerable<TElement> Retrieve()
        {
            // Table<TElement>() is a lazy query, so rows are read only when the result is
            // enumerated.
            return Database == null ? new List<TElement>() : Database.Table<TElement>();
        }

        public TElement Retrieve(TKey key)
        {
            // Get throws instead of returning default when no row has this key, so a missing
            // record surfaces as an exception.
            return Database == null ? default(TElement) : Database.Get<TElement>(key);
        }

        public void Save(IEnumerable<TElement> elements)
        {
            Database?.InsertAll(elements);
        }

        [System.Obsolete("Метод сохранения должен возвращать результат. Используйте метод SaveRecord")]
        public void Save(TElement element)
        {
            Database?.InsertOrReplace(element);
        }

        public int SaveRecord(TElement element)
        {
            // The value is the number of rows written, so 0 means nothing was saved or there is no
            // connection.
            return Database?.InsertOrReplace(element) ?? 0;
        }

        public int InsertRecord(TElement element)
        {
            return Database?.Insert(element) ?? 0;
        }

        [System.Obsolete("Метод обновления должен возвращать результат. Используйте метод UpdateRecord")]
        public void Update(TElement element)
        {
            Database?.Update(element);
        }

        public int UpdateRecord(TElement element)
        {
            return Database?.Update(element) ?? 0;
        }

        public void Update(IEnumerable<TElement> elements)
        {
            Database?.UpdateAll(elements);
        }

        /// <summary>
        /// Удаление из базы по первичному ключу
        /// </summary>
        /// <param name="element">Сущность таблицы</param>
        public int DeleteRecord(TElement element)
        {
            return Database?.Delete(element) ?? 0;
        }

        /// <summary>
        /// Удаление из базы по первичному ключу
        /// </summary>
        /// <param name="key">Первичный ключ записи</param>
        public int DeleteRecordByKey(object key)
        {
            // The key is matched against the primary key column of TElement's table.
            return Database?.Delete<TElement>(key) ?? 0;
        }

        /// <summary>
        /// Удаление всех записей таблицы
        /// </summary>
        public int DeleteAllRecords()
        {
            // The value is the count of deleted rows, for example 0 for an already empty table.
            return Database?.DeleteAll<TElement>() ?? 0;
        }
    }
}
