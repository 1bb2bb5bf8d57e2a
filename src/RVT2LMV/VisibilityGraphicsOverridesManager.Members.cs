/*
 * Reads the colours that a view's category overrides and filter overrides set and records them per
 * element UniqueId, over the elements of all the given documents. Both setup methods walk the
 * element stream from ElementsOf and hand each matching element to AddOrUpdateColorForElement. The
 * filter pass goes from the last filter to the first, so the highest-priority filter makes the
 * last call for an element. ElementsOf disposes each element after the loop body has used it, so
 * no element may be kept past its iteration.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace RVT2LMV
{
    public partial class VisibilityGraphicsOverridesManager
    {
        private void InternalSetupForCateoryOverride(View view, List<Document> docs)
        {
            // Each category's overrides are read once; null marks a category without any.
            var categorySettings = new Dictionary<int, ColorSettings>();

            foreach (Element el in ElementsOf(docs))
            {
                Category category = el.Category;
                if (category == null) continue;

                ColorSettings colorSettings;
                // The cache key is the category's integer id, so elements of one category from
                // different documents share a single reading of this view's overrides.
                if (!categorySettings.TryGetValue(category.Id.IntegerValue, out colorSettings))
                {
                    // The returned flag is not checked here; only the out value is cached and
                    // tested below.
                    ColorSettings.ReadFromOverrideGraphicSettings(view.GetCategoryOverrides(category.Id), out colorSettings);
                    categorySettings[category.Id.IntegerValue] = colorSettings;
                }

                // The cast to object makes this a plain reference test, so any == operator that
                // ColorSettings defines is bypassed.
                if ((object)colorSettings != null)
                {
                    AddOrUpdateColorForElement(el.UniqueId, colorSettings);
                }
            }
        }

        private void InternalSetupForFilterOverride(View view, List<Document> docs)
        {
            // The filter listed first takes precedence, so the filters are merged from the last one up.
            var filterIds = new List<ElementId>(view.GetFilters());
            filterIds.Reverse();

            foreach (ElementId filterId in filterIds)
            {
                // The filter is looked up in m_dbDocument only, while the elements it is matched
                // against come from every document in docs.
                var filter = m_dbDocument.GetElement(filterId) as ParameterFilterElement;
                if (filter == null) continue;

                ColorSettings colorSettings;
                if (ColorSettings.ReadFromOverrideGraphicSettings(view.GetFilterOverrides(filterId), out colorSettings))
                {
                    var categories = new HashSet<int>();
                    foreach (ElementId categoryId in filter.GetCategories())
                    {
                        categories.Add(categoryId.IntegerValue);
                    }
                    ElementFilter elementFilter = filter.GetElementFilter();

                    foreach (Element el in ElementsOf(docs))
                    {
                        // An element matches when the filter lists its category and, if the filter
                        // has rules, the element passes them; an element with no category never
                        // matches.
                        if (el.Category != null && categories.Contains(el.Category.Id.IntegerValue) &&
                            (elementFilter == null || elementFilter.PassesFilter(el)))
                        {
                            AddOrUpdateColorForElement(el.UniqueId, colorSettings);
                        }
                    }
                }

                // Reached whether or not the filter carried overrides, so each filter that
                // resolved is disposed once.
                filter.Dispose();
            }
        }

        // The elements (not types) of the documents, each disposed once the caller is done with it.
        private static IEnumerable<Element> ElementsOf(List<Document> docs)
        {
            foreach (Document doc in docs)
            {
                // Element types such as family symbols are left out, so only placed elements get
                // colours.
                var collector = new FilteredElementCollector(doc).WhereElementIsNotElementType();
                foreach (Element el in collector)
                {
                    yield return el;
                    // Runs only when the caller asks for the next element, so the loop body has
                    // finished with el first; a caller that stops early leaves this element and
                    // the collector undisposed.
                    el.Dispose();
                }
                collector.Dispose();
            }
        }
    }
}
