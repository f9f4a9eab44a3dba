using System.Collections.Generic;

namespace Common.CoreStandard.Interfaces
{
    /// <summary>
    /// TKey is contravariant because it is only taken as input. The new() constraint matches
    /// sqlite-net, which creates TElement instances when reading rows. The base implementation
    /// returns empty results and 0 counts when no connection exists.
    /// </summary>
    public interface ILocalDatabaseRepository<TElement, in TKey>
        where TElement : new()
    {
        /// <summary>
        /// Получение списка элементов списка
        /// </summary>
        /// <returns>Список элементов</returns>
        IEnumerable<TElement> Retrieve();

        /// <summary>
        /// Получение элемента по идентификатору
        /// </summary>
        /// <param name="key">Идентификатор</param>
        /// <returns>Найденный элемент</returns>
        TElement Retrieve(TKey key);

        /// <summary>
        /// Сохранение списка элементов в таблицу
        /// </summary>
        /// <param name="elements">Список сохраняемых элементов</param>
        void Save(IEnumerable<TElement> elements);

        /// <summary>
        /// Сохранение элемента в таблицу
        /// </summary>
        /// <param name="element">Элемент сохраняемый в таблицу</param>
        [System.Obsolete]
        void Save(TElement element);

        /// <summary>
        /// Метод сохранения записи в таблице
        /// </summary>
        /// <returns>Фактическое количество записей сохраненные в таблице</returns>
        int SaveRecord(TElement element);

        /// <summary>
        /// Метод удаления таблицы
        /// </summary>
        void DropTable();
    }
}
