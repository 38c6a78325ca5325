using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Indexer.Local.Impl.Queue
{
    /// <summary>
    /// Очередь с коллекцией уникальных значений и возможностью поиска элементов.
    /// </summary>      
    public class EditableUniqueQueue<T> : IEnumerable<T> where T : class
    {
        /// <summary>
        /// Хэш-индексы уникальности.
        /// </summary>
        private readonly HashSet<T> hashSet;
        /// <summary>
        /// Очередь.
        /// </summary>
        private readonly LinkedList<T> linkedList;


        /// <summary>
        /// Создает уникальную очередь.
        /// </summary>
        public EditableUniqueQueue()
        {
            hashSet = new HashSet<T>();
            linkedList = new LinkedList<T>();
        } 

        /// <summary>
        /// Элементы.
        /// </summary>
        public int Count {
            get { return linkedList.Count; }
        }

        /// <summary>
        /// Очистка.
        /// </summary>
        public void Clear() {
            linkedList.Clear();
            hashSet.Clear();
        }

        /// <summary>
        /// Проверка наличия элемента в очереди по T.Equals и T.GetHash.
        /// </summary>
        public bool Contains(T item) {
            return hashSet.Contains(item);
        }

        /// <summary>
        /// Выбрать и удалить.
        /// </summary>
        public T Dequeue() {
            var first = linkedList.First;
            if (first == null) {
                throw new InvalidOperationException("Queue is empty");
            } 
            var result = first.Value; 
            hashSet.Remove(result);
            linkedList.Remove(result);
            return result;
        }  

        /// <summary>
        /// Добавляет элемент в очередь.
        /// </summary>
        public void Enqueue(T item) {
            if (hashSet.Add(item)) {
                linkedList.AddLast(item);
            }
        }

        /// <summary>
        /// Проверка наличия элемента в очереди согласно переданному предикату.
        /// </summary>
        /// <param name="predicate">Предикат проверки наличия.</param>
        /// <returns>Результат проверки наличия.</returns>
        public bool Contains(Predicate<T> predicate)
        {
            return hashSet.Any(k => predicate(k));
        }

        /// <summary>
        /// Возвращает енумератор.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return linkedList.GetEnumerator();
        }

        /// <summary>
        /// Возвращает первый запрошенный элемент запроса.
        /// </summary>
        public T Peek()
        {
            var first = linkedList.First;
            if (first == null) {
                throw new InvalidOperationException("Queue is empty");
            }
            return first.Value;
        }

        /// <summary>
        /// Извлекает все элементы, совпавшие с предикатом.
        /// </summary>
        /// <param name="match">Предикат</param>
        /// <returns>Все совпавшие элементы.</returns>
        public T[] ExtractAll(Predicate<T> match)
        {
            var result = linkedList.Where(i => match(i)).ToArray();
            foreach (var key in result) {
                linkedList.Remove(key);
                hashSet.Remove(key);
            }
            return result;
        }

        /// <summary>
        /// Заменяет элементы itemsToBeReplaced элементом itemToStore
        /// </summary>
        public void ChangeItems(T itemToStore, IEnumerable<T> itemsToBeReplaced)
        {
            var itemWasReplaced = false;
            foreach (var item in itemsToBeReplaced)
            {
                var queueItem = linkedList.Find(item);
                if (queueItem == null)
                    continue;

                if (!itemWasReplaced)
                {
                    linkedList.AddAfter(queueItem, itemToStore);
                    itemWasReplaced = true;
                    linkedList.Remove(queueItem);
                }
                else if (!ReferenceEquals(queueItem.Value, itemToStore))
                {
                    linkedList.Remove(queueItem);
                }
                
                hashSet.Remove(queueItem.Value);
            }

            if (itemWasReplaced)
                hashSet.Add(itemToStore);
        }
        
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
