// Stand-in for the CAD host API (element filtering): plain data and real maths, not the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    // A filter is a predicate on elements; the built-in kinds below are predicates too.
    public class ElementFilter : IDisposable
    {
        private readonly Func<Element, bool> m_predicate;

        public ElementFilter(Func<Element, bool> predicate)
        {
            m_predicate = predicate;
        }

        public bool PassesFilter(Element element) => m_predicate(element);

        public void Dispose()
        {
        }
    }

    public class ElementIsElementTypeFilter : ElementFilter
    {
        public ElementIsElementTypeFilter(bool inverted = false)
            : base(e => (e is ElementType) != inverted)
        {
        }
    }

    public class LogicalOrFilter : ElementFilter
    {
        public LogicalOrFilter(ElementFilter filter1, ElementFilter filter2)
            : base(e => filter1.PassesFilter(e) || filter2.PassesFilter(e))
        {
        }
    }

    // Yields the document's elements in id order that pass every filter added so far.
    public class FilteredElementCollector : IEnumerable<Element>, IDisposable
    {
        private readonly Document m_document;
        private readonly List<Func<Element, bool>> m_filters = new List<Func<Element, bool>>();

        public FilteredElementCollector(Document document)
        {
            m_document = document;
        }

        public FilteredElementCollector OfClass(Type type) => Where(type.IsInstanceOfType);

        public FilteredElementCollector WhereElementIsNotElementType() => Where(e => !(e is ElementType));

        public FilteredElementCollector WherePasses(ElementFilter filter) => Where(filter.PassesFilter);

        public ICollection<ElementId> ToElementIds() => this.Select(e => e.Id).ToList();

        public FilteredElementIterator GetElementIterator() => new FilteredElementIterator(this.ToList());

        /// <summary>
        /// Enumerating with no filter added yields every element of the document in this stub,
        /// whereas Revit throws an InvalidOperationException when a collector with no filter
        /// applied is iterated.
        /// </summary>
        public IEnumerator<Element> GetEnumerator() => m_document.Elements.Where(e => m_filters.All(f => f(e))).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
        }

        private FilteredElementCollector Where(Func<Element, bool> filter)
        {
            m_filters.Add(filter);
            return this;
        }
    }

    public class FilteredElementIterator : IEnumerator<Element>
    {
        private readonly IList<Element> m_elements;
        private int m_index = -1;

        internal FilteredElementIterator(IList<Element> elements)
        {
            m_elements = elements;
        }

        public Element Current => m_index >= 0 && m_index < m_elements.Count ? m_elements[m_index] : null;

        object IEnumerator.Current => Current;

        public bool MoveNext()
        {
            if (m_index < m_elements.Count)
                m_index++;
            return m_index < m_elements.Count;
        }

        public void Reset()
        {
            m_index = -1;
        }

        public void Dispose()
        {
        }
    }
}
