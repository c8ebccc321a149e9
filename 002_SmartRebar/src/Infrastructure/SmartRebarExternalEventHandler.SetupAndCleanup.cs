/*
 * Runs the setup and cleanup commands of the external event handler. Each command first checks
 * that a document is open, then reads or changes the Revit model, keeps its results in the shared
 * _state and reports to _window. Picking a slab stores only the floor's id in
 * _state.SelectedFloorId. Loading types fills the window's lists through ToOptions. Deleting
 * removes whatever ids earlier generation collected in the _state lists, then empties them. Every
 * window call uses ?. so a command still acts on the model when no window is attached.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using SmartRebar.Helpers;
using SmartRebar.Models;

namespace SmartRebar.Infrastructure
{
    public partial class SmartRebarExternalEventHandler : IExternalEventHandler
    {
        /// <summary>
        /// Reports the active view to the window. Preview, zones and generation all need a plan
        /// view, so anything else is reported as unsuitable.
        /// </summary>
        private void ExecuteValidateActiveView(UIApplication app)
        {
            UIDocument uidoc = app.ActiveUIDocument;
            // Both the UIDocument and its Document are checked, so nothing below runs against a
            // missing project.
            if (uidoc == null || uidoc.Document == null)
            {
                _window?.AppendLog("Нет активного документа Revit.");
                return;
            }

            // The cast yields null for any view that is not a plan, and also when there is no
            // active view, which the message shows with a placeholder name.
            ViewPlan viewPlan = uidoc.ActiveView as ViewPlan;
            if (viewPlan == null)
            {
                _window?.SetActiveViewInfo("Не 2D план: " + (uidoc.ActiveView?.Name ?? "<нет вида>"));
                _window?.AppendLog("Активный вид не является 2D планом.");
                return;
            }

            // The level's elevation is passed through FtToM and printed with three decimals; a
            // plan without a generating level is still accepted.
            string level = viewPlan.GenLevel != null
                ? $"{viewPlan.GenLevel.Name} ({FtToM(viewPlan.GenLevel.Elevation):F3} м)"
                : "без уровня";
            _window?.SetActiveViewInfo($"{viewPlan.Name} | Id={viewPlan.Id.IntegerValue} | уровень {level}");
            _window?.AppendLog("Активный вид подходит: " + viewPlan.Name + ".");
        }

        /// <summary>
        /// The user picks one floor; FloorSelectionFilter lets nothing else be picked. Esc ends in
        /// Execute as a cancelled operation and keeps the previous slab.
        /// </summary>
        private void ExecutePickSlab(UIApplication app)
        {
            UIDocument uidoc = app.ActiveUIDocument;
            if (uidoc == null || uidoc.Document == null)
            {
                _window?.AppendLog("Нет активного документа Revit.");
                return;
            }

            // PickObject waits until the user picks; cancelling throws before the next lines, so
            // _state.SelectedFloorId keeps its earlier value.
            Reference picked = uidoc.Selection.PickObject(ObjectType.Element, new FloorSelectionFilter(), "Выберите плиту");
            // Nothing in _state changes if the picked element does not resolve to a Floor.
            Floor floor = uidoc.Document.GetElement(picked.ElementId) as Floor;
            if (floor == null)
            {
                _window?.AppendLog("Не удалось получить выбранную плиту.");
                return;
            }

            // Only the id is kept, so later commands fetch the floor again from the current
            // document.
            _state.SelectedFloorId = floor.Id;
            _window?.SetSelectedSlabInfo($"{floor.Name} | Id={floor.Id.IntegerValue}");
            _window?.AppendLog("Плита выбрана: Id=" + floor.Id.IntegerValue + ".");
        }

        /// <summary>
        /// Fills the window's nine type lists from the project. Tag and span-symbol types are family
        /// symbols of their categories; dimension types are the linear ones.
        /// </summary>
        private void ExecuteLoadGenerationTypes(UIApplication app)
        {
            UIDocument uidoc = app.ActiveUIDocument;
            if (uidoc == null || uidoc.Document == null)
            {
                _window?.AppendLog("Нет активного документа Revit.");
                return;
            }

            Document doc = uidoc.Document;
            // OfClass gathers every element of one type class; Symbols narrows family symbols to
            // one category, giving tag and span-symbol families.
            RevitOptionItem[] OfClass<T>() where T : Element =>
                ToOptions(new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>());
            RevitOptionItem[] Symbols(BuiltInCategory category) =>
                ToOptions(new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)).OfCategory(category).Cast<Element>());

            RevitOptionItem[] areaTypes = OfClass<AreaReinforcementType>();
            RevitOptionItem[] pathTypes = OfClass<PathReinforcementType>();
            RevitOptionItem[] barTypes = OfClass<RebarBarType>();
            // Only dimension styles whose StyleType is Linear are kept; all other styles are left
            // out.
            RevitOptionItem[] dimensionTypes = ToOptions(new FilteredElementCollector(doc).OfClass(typeof(DimensionType))
                .Cast<DimensionType>().Where(x => x.StyleType == DimensionStyleType.Linear));

            // The arguments must follow the parameter order of SetGenerationTypes: area, path,
            // hook and bar types, then area tags, area span symbols, path tags, path span symbols
            // and dimension types.
            _window?.SetGenerationTypes(
                areaTypes,
                pathTypes,
                OfClass<RebarHookType>(),
                barTypes,
                Symbols(BuiltInCategory.OST_AreaReinTags),
                Symbols(BuiltInCategory.OST_AreaReinSpanSymbol),
                Symbols(BuiltInCategory.OST_PathReinTags),
                Symbols(BuiltInCategory.OST_PathReinSpanSymbol),
                dimensionTypes);
            _window?.AppendLog($"Найдено типов: Area={areaTypes.Length}, Path={pathTypes.Length}, стержней={barTypes.Length}, размеров={dimensionTypes.Length}.");
        }

        /// <summary>
        /// Family symbols are shown as family name and type name, so same-named types from
        /// different families stay apart; the items are sorted by that text, and empty input gives
        /// an empty array.
        /// </summary>
        private static RevitOptionItem[] ToOptions(IEnumerable<Element> elements)
        {
            return elements
                .Select(e => new RevitOptionItem
                {
                    Id = e.Id,
                    DisplayName = e is FamilySymbol symbol ? symbol.FamilyName + ": " + symbol.Name : e.Name
                })
                .OrderBy(x => x.DisplayName)
                .ToArray();
        }

        /// <summary>
        /// Deletes everything the last generation made, in its own transaction, so it must be
        /// called while no transaction is open. GeneratedDimensionIds also holds the helper lines
        /// and the problem highlights.
        /// </summary>
        private void ExecuteDeleteGeneratedAreaReinforcement(UIApplication app)
        {
            UIDocument uidoc = app.ActiveUIDocument;
            if (uidoc == null || uidoc.Document == null)
            {
                _window?.AppendLog("Нет активного документа Revit.");
                return;
            }

            Document doc = uidoc.Document;
            // The four lists are merged and filtered, so ids that are invalid or whose elements
            // are gone, for example deleted by hand, are skipped; the comparer then drops an id
            // listed twice.
            List<ElementId> idsToDelete = _state.GeneratedTagIds
                .Concat(_state.GeneratedSpanSymbolIds)
                .Concat(_state.GeneratedDimensionIds)
                .Concat(_state.GeneratedReinforcementIds)
                .Where(id => id != null && id != ElementId.InvalidElementId && doc.GetElement(id) != null)
                .Distinct(new ElementIdEqualityComparer())
                .ToList();

            // A transaction is opened only when there is something to delete, so an empty run
            // leaves no entry in the undo history.
            if (idsToDelete.Count > 0)
            {
                using (Transaction t = new Transaction(doc, "SmartRebar - Delete Generated Reinforcement"))
                {
                    t.Start();
                    doc.Delete(idsToDelete);
                    t.Commit();
                }
            }

            // The lists are cleared even when nothing was deleted, so stale ids never reach a
            // later delete.
            _state.GeneratedReinforcementIds.Clear();
            _state.GeneratedTagIds.Clear();
            _state.GeneratedSpanSymbolIds.Clear();
            _state.GeneratedDimensionIds.Clear();

            // With nothing deleted, the command ends without setting a status or writing to the
            // log.
            if (idsToDelete.Count == 0)
                return;

            _window?.SetGeneratedStatus("Армирование удалено.");
            _window?.AppendLog($"Удалено созданных элементов: {idsToDelete.Count}.");
        }

        private string DescribeReference(Document doc, Reference reference)
        {
            // The description comes straight from ReferenceDescriber.Describe for the given
            // document and reference.
            return ReferenceDescriber.Describe(doc, reference);
        }
    }
}
