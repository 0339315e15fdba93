/*
 * Builds the screen side of the teaching page. OnLoad lays out the teaching canvas and the object
 * tree, applies the system parameter's background colour and fills the tree. DxfParser reads a DXF
 * text file as code/value line pairs and turns the LINE and ARC entities of its ENTITIES section
 * into objects on the teaching canvas's active layer. The tree is rebuilt from the canvas model on
 * each UpdateObjetsInTreeView call, so it only shows a change made after that call's next run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using CoreUnit.Control.UserControl.Canvas;
using CoreUnit.Scanner.UserControl.ScannerCanvas;
using VisionCommon;
using WeldingCommon;
using SystemParameter = WeldingCommon.Settings.SystemParameter;

namespace GUI
{
    /// <summary>
    /// The teaching page's screen part: the object tree beside the teaching canvas, the auto page's
    /// canvas, DXF import and the setting the canvases are drawn with.
    /// </summary>
    public partial class MainPage
    {
        private readonly TreeView _ObjectTree = new TreeView { Dock = DockStyle.Left, Width = 200 };

        public ScannerCanvasUserCtrl ScannerCanvasCtrlAutoPage { get; } = new ScannerCanvasUserCtrl();

        protected override void OnLoad(EventArgs e)
        {
            ScannerCanvasCtrlTeaching.Dock = DockStyle.Fill;
            Controls.Add(ScannerCanvasCtrlTeaching);
            // The tree is added after the Fill canvas, so WinForms docks it to the left first and
            // the canvas fills the rest.
            Controls.Add(_ObjectTree);
            ReloadSetting();
            UpdateObjetsInTreeView();
            base.OnLoad(e);
        }

        public void UpdateObjetsInTreeView()
        {
            // Rebuilt from scratch each call: one root per layer, "Layer i", with one child "No:
            // Type (X, Y)" per object, taken from PF1.
            _ObjectTree.Nodes.Clear();
            CanvasLayer[] layers = ScannerCanvasCtrlTeaching.Model.Layers;
            for (int i = 0; i < layers.Length; i++)
            {
                TreeNode layerNode = _ObjectTree.Nodes.Add($"Layer {i}");
                foreach (IDrawObject obj in layers[i].Objects)
                    layerNode.Nodes.Add($"{obj.No}: {obj.Type} ({obj.PF1.X}, {obj.PF1.Y})");
            }
            _ObjectTree.ExpandAll();
            // Callers such as DxfParser change the objects, so the canvas is redrawn here too.
            ScannerCanvasCtrlTeaching.Invalidate();
        }

        /// <summary>
        /// Re-reads the system parameter and draws both canvases with its background colour.
        /// </summary>
        public void ReloadSetting()
        {
            SystemParameter parameter = Status.AuroraEnv.SettingEntry[CommonSettingIds.SystemParameter] as SystemParameter;
            // Without a SystemParameter entry both canvases keep their current colours.
            if (parameter == null) return;

            ScannerCanvasCtrlTeaching.BackColor = parameter.CanvasBackgroundColor;
            ScannerCanvasCtrlAutoPage.BackColor = parameter.CanvasBackgroundColor;
        }

        /// <summary>
        /// The scout fields the field window saved; the field scan visits these.
        /// </summary>
        public void UpdateScoutField(List<ChildBufRowCol> scoutFields)
        {
            _ScoutFields = scoutFields;
        }

        /// <summary>
        /// Adds the LINE and ARC entities of a DXF file (mm, angles counter-clockwise in degrees) to
        /// the teaching canvas's active layer; other entities are skipped.
        /// </summary>
        public void DxfParser(string fileName)
        {
            SystemParameter parameter = Status.AuroraEnv.SettingEntry[CommonSettingIds.SystemParameter] as SystemParameter;
            // New lines take the default line width, or 1 when there is no system parameter.
            float width = parameter?.fLineDefualtWidth ?? 1;
            List<IDrawObject> objects = ScannerCanvasCtrlTeaching.Model.ActiveLayer.Objects;

            string[] lines = File.ReadAllLines(fileName);
            bool inEntities = false;
            string entity = null;
            Dictionary<int, double> values = new Dictionary<int, double>();
            // Reads two lines per step, a group code and then its value; an odd last line is
            // ignored. A code line that is not an integer makes int.Parse throw, leaving objects
            // already added in the layer and the tree not refreshed.
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                int code = int.Parse(lines[i].Trim(), CultureInfo.InvariantCulture);
                string value = lines[i + 1].Trim();
                // An entity is only committed when the next code 0 arrives. For example, "0 LINE,
                // 10 1, 20 2, 11 3, 21 4, 0 ENDSEC" adds the line (1,2)-(3,4) when ENDSEC is read.
                if (code == 0)
                {
                    if (inEntities && entity != null)
                        AddDxfEntity(objects, entity, values, width);
                    entity = value;
                    values.Clear();
                    // ENDSEC becomes the current entity, but inEntities is now false, so it is
                    // never added.
                    if (value == "ENDSEC") inEntities = false;
                }
                else if (code == 2 && value == "ENTITIES")
                {
                    // Clearing entity keeps the SECTION marker read just before from being treated
                    // as an entity.
                    inEntities = true;
                    entity = null;
                }
                else if (code >= 10 && code <= 59 && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                {
                    values[code] = number;
                }
            }
            UpdateObjetsInTreeView();
        }

        private static void AddDxfEntity(List<IDrawObject> objects, string entity, Dictionary<int, double> values, float width)
        {
            // A code the entity lacked reads as 0.
            double V(int code) => values.TryGetValue(code, out double v) ? v : 0;

            IDrawObject obj;
            if (entity == "LINE")
            {
                obj = new Line(new UnitPoint(V(10), V(20)), new UnitPoint(V(11), V(21)), width, Color.Black);
            }
            else if (entity == "ARC")
            {
                // The centre comes from codes 10/20, the radius from 40 and the start and end
                // angles from 50/51, in DXF degrees as given.
                Arc arc = new Arc { Center = new UnitPoint(V(10), V(20)), Radius = (float)V(40), StartAngle = (float)V(50) };
                arc.EndAngle = (float)V(51);
                obj = arc;
            }
            else
            {
                return;
            }
            // Numbering continues after the objects already on the layer: with 3 there, the new
            // one gets No 4.
            obj.No = objects.Count + 1;
            objects.Add(obj);
        }
    }
}
