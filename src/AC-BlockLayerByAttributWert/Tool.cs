/*
 * Moves block references onto layers chosen by the value of one of their attributes, as defined in
 * a configuration. The first RunTool initializes the environment, asks for a configuration and
 * returns if none is chosen. The second RunTool does all of its work in one transaction. It keeps
 * only the mappings whose block exists, resolves every target layer id up front, then reassigns
 * each reference's layer by a case-insensitive value match before committing.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using AcObjectExtensions;


namespace AcBlockLayerByAttributWert
{
    internal class Tool : acMain.acMain
    {
        /// <summary>
        /// Static and reassigned from Settings.Default on every RunTool call.
        /// </summary>
        internal static Properties.Settings _Settings;

        /// <summary>
        ///     Zieht auf Basis der Konfiguration die Elemente von einem Layer auf einem anderen Layer
        /// </summary>
        /// <param name="_ExportToAutoCAD">if set to <c>true</c> [_ export to auto cad].</param>
        /// <param name="_Batch">if set to <c>true</c> [_batch].</param>
        public static void RunTool(bool _ExportToAutoCAD, bool _Batch)
        {
            _Settings = AcBlockLayerByAttributWert.Properties.Settings.Default;

            // Runs before the editor and database held by ToolMain.mInitialize are read below.
            acMain.acMain._myInit();

            ConfigTemplate _CurrentConfig;
            _CurrentConfig = ConfigTemplate.SelectConfig(ToolMain.mInitialize._ed);

            // A null configuration ends the command before any transaction is opened, so the
            // drawing is left unchanged.
            if(_CurrentConfig == null){
                return;
            }

            RunTool(ToolMain.mInitialize._db,_CurrentConfig);
        }
        /// <summary>
        ///     Führt die Verschiebung von Layer Ordnungsbasiert durch
        /// </summary>
        /// <param name="_db">Datenbasis</param>
        /// <param name="_CurrentConfig">Bearbeitungs-Block-Layer Konfiguration</param>
        public static void RunTool(Database _db, ConfigTemplate _CurrentConfig)
        {
            _Settings = AcBlockLayerByAttributWert.Properties.Settings.Default;
            using (Transaction _Tr = _db.TransactionManager.StartTransaction())
            {
                List<BlockAttributLayerZuordnung> _FilteredBAZ = new List<BlockAttributLayerZuordnung>();
                // Mappings whose block is not defined in the drawing are dropped, so the block
                // table lookup below only runs for existing names.
                foreach (BlockAttributLayerZuordnung _BAZ in _CurrentConfig.BlockZuordnungDefinition)
                {
                    if (_db.dtBlockExist(ToolMain.mInitialize._ed, _BAZ.BlockName, false))
                    {
                        _FilteredBAZ.Add(_BAZ);
                    }
                }
                foreach (BlockAttributLayerZuordnung _BAZ in _FilteredBAZ)
                {                    
                    // Each target layer id is stored on its mapping before any reference is
                    // touched, so the assignment loop can use LayerID directly.
                    foreach (WertLayerZuordnung _WZ in _BAZ.LayerZuWerten)
                    {
                        _WZ.LayerID = _db.dtAddLayer(_Tr, _WZ.Layer);
                    }
                }
                foreach (BlockAttributLayerZuordnung _BAZ in _FilteredBAZ)
                {
                    BlockTableRecord _btrB = _db.dtGetBlockTableRecord(_Tr, _BAZ.BlockName);
                    try
                    {
                        foreach (ObjectId _oid in _btrB.dtGetBlockreferencies(_Tr, true))
                        {
                            // The last argument forces references on locked layers to open for
                            // write as well.
                            BlockReference _br = (BlockReference)_Tr.GetObject(_oid, OpenMode.ForWrite, false, true);
                            try
                            {
                                Dictionary<string,string> _AttribList = _br.AttributeCollection.dtGetAttributes(_Tr);
                                // References that lack the configured tag keep their current
                                // layer.
                                if (_AttribList.ContainsKey(_BAZ.AttributTAG))
                                {
                                    // Both sides are upper-cased, so an attribute value "Wall"
                                    // matches a mapping value "WALL".
                                    string _AttribText = _AttribList[_BAZ.AttributTAG].ToUpper();
                                    foreach (WertLayerZuordnung _WZ in _BAZ.LayerZuWerten)
                                    {
                                        // Because of the break, the first matching mapping wins
                                        // and any later duplicate value is ignored.
                                        if(_WZ.Wert.ToUpper() == _AttribText){
                                            _br.LayerId = _WZ.LayerID;
                                            break;
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                if (_br != null)
                                {
                                    _br.Dispose();
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (_btrB != null)
                        {
                            _btrB.Dispose();
                        }
                    }
                }
                // Commit only happens after every block has been processed, so an exception before
                // this point leaves all layer changes uncommitted.
                _Tr.Commit();
            }
        }
    }
}
