using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SELLELIN.Tools;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;

namespace SELLELIN.valreNo.ConfigTool.Mapper.MapActions {
    /// <summary>
    /// The action that represents copying an array of functoids.
    /// </summary>
	public class CopyFunctoidsAction : SimpleMapAction, IXMLExportable {
        /// <summary>
        /// The functoid or functoids to copy
        /// </summary>
        public IEnumerable<FunctoidViewModel> Functoids { get; private set; }
        /// <summary>
        /// Should the copies be offset past the index span of the originals before inserting?
        /// </summary>
        public Boolean Offset { get; set; }
        private readonly List<ItemAndContainer> m_duplicates = new List<ItemAndContainer>();

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="map">The map to operate on.</param>
        /// <param name="functoids">The functoids to copy.</param>
        public CopyFunctoidsAction(MapViewModel map, IEnumerable<FunctoidViewModel> functoids) : base(map) {
            // Copied into a list so Do and Export enumerate the same fixed set.
            List<FunctoidViewModel> funcs = new List<FunctoidViewModel>(functoids);
            Functoids = funcs;
        }

        /// <summary>
        /// Constructor to create from the xml of an exported copy functoids action.
        /// </summary>
        /// <param name="map">The map to operate on.</param>
        /// <param name="elem">The report element to read the action from.</param>
        public CopyFunctoidsAction(MapViewModel map, XmlElement elem) : base(map) {
            // Throws if the Offset attribute is missing or not "True"/"False", matching the
            // ToString output Export writes.
            Offset = Boolean.Parse(elem.GetAttribute("Offset"));
            List<FunctoidViewModel> funcs = new List<FunctoidViewModel>();
            foreach (XmlElement func in elem.SelectNodes("Functoid"))
                funcs.Add(new FunctoidViewModel(map, func));
            Functoids = funcs;
        }

        /// <summary>
        /// Duplicates and inserts the functoids into the map.
        /// </summary>
        public override void Do() {
            Int32 offset = 0;
            if (Offset) {
                // Offset is the span of the whole group; e.g. functoids over indexes 3 to 5 shift
                // every copy by 3, placing them at 6 to 8.
                Int32 min = Functoids.Min(item => item.FirstIndex);
                offset = Functoids.Max(item => item.LastIndex) - min + 1;
            }
            Map.DeselectAll();
            foreach (FunctoidViewModel func in Functoids) {
                FunctoidViewModel dup = func.Duplicate();
                // Name is made unique before insertion so the copy does not collide with its
                // original in the same column.
                dup.Name = Map.GetUniqueFunctoidName(dup.Column, dup);
                dup.Index += offset;
                ItemAndContainer container = new ItemAndContainer(dup, Map.GetFunctoidCollection(dup.Column) as IList);
                container.Container.Add(container.Item);
                Map.SetSelected(dup, true);
                m_duplicates.Add(container);
            }
            // An empty Functoids list leaves Complete false; Min would already throw on empty when
            // Offset is set.
            Complete = m_duplicates.Any();
        }
        /// <summary>
        /// Removes duplicated functoids from the map.
        /// </summary>
        protected override void OnUndo() {
            m_duplicates.ForEach(duplicate => {
                duplicate.Container.Remove(duplicate.Item);
            });
        }
        /// <summary>
        /// Replaces previously removed functoids into the map.
        /// </summary>
        protected override void OnRedo() {
            m_duplicates.ForEach(duplicate => {
                duplicate.Container.Add(duplicate.Item);
            });
        }
        /// <summary>
        /// Disposes of functoids that where not re-applied.
        /// </summary>
        public override void Dispose() {
            if (Undone)
                m_duplicates.ForEach(duplicate => {
                    duplicate.Item.Dispose();
                });
            base.Dispose();
        }

        /// <summary>
        /// Exports this action into a history report.
        /// </summary>
        /// <param name="doc">The xml document to export to.</param>
        /// <returns>The xml element to append to a history report.</returns>
        public XmlElement Export(XmlDocument doc) {
            var copy = doc.CreateElement("CopyFunctoidsAction");
            // Only the flag and source functoids are exported; the duplicates are recreated when
            // the action is rebuilt from this element.
            copy.SetAttribute("Offset", Offset.ToString());
            foreach (var funcs in Functoids)
                copy.AppendChild(funcs.Export(doc));
            return copy;
        }
    }
}
