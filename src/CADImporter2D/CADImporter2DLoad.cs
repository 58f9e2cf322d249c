/*
 * Static helpers that load a CAD drawing with CADImport and either export it to PDF, DXF or BMP,
 * or build a Unity scene from it. Each export method creates its own CADImage, loads the file,
 * writes the output and disposes what it created. LoadFile instead works on static state from the
 * base class: the shared cadImage, cadParams, sceneGameObject and CADEntityGameObjectList. It
 * iterates the drawing's entities through the two callbacks, then groups the entity objects under
 * one parent per block. TaskLoadFile posts LoadFile to the caller's synchronization context, so
 * the load runs on that thread.
 */
using CADImport;
using CADImport.Export;
using CADImport.Export.DirectCADtoDXF;
using CADImporter2D;
using Paroxe.PdfRenderer;
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace CADImporter2D
{
    public class CADImporter2DLoad : CADImporter2DLoadBase
    {
        public static Dictionary<string, List<GameObject>> BlocksGameObjects;

        void Start()
        {

        }

        public static void SaveToPdf(string cadPath, string savePath)
        {
            CADImage cadImage = CADImage.CreateImageByExtension(cadPath);
            cadImage.LoadFromFile(cadPath);

            using (CADToPDF export = new CADToPDF(cadImage))
            {
                // With more than one layout, each layout becomes a separate page of the same PDF
                // file.
                if (cadImage.LayoutsCount > 1)
                    export.Settings.LayoutsExportMode = CADImport.Export.LayoutsExportOption.AsSeparatePagesMultilayoutFile;

                // The page size matches the drawing's absolute extents.
                export.Settings.PageWidth = cadImage.AbsWidth;
                export.Settings.PageHeight = cadImage.AbsHeight;
                export.SaveToFile(savePath);
            }
            cadImage.Dispose();
        }

        public static void SaveAsDXF(string cadPath, string savePath)
        {
            CADImage cadImage = CADImage.CreateImageByExtension(cadPath);
            cadImage.LoadFromFile(cadPath);
            var export = new CADtoDXF(cadImage)
            {
                Version = DWGVersion.AC1015,
            };
            export.SaveToFile(savePath);
            export.Dispose();
            cadImage.Dispose();
        }

        public static void SaveToBmp(string cadPath, string savePath, int width = 4096)
        {
            CADImage cadImage = CADImage.CreateImageByExtension(cadPath);
            cadImage.LoadFromFile(cadPath);

            // Height keeps the drawing's aspect ratio, for example width 4096 with extents 200 by
            // 100 gives 2048. Max keeps at least one pixel, and a zero drawing width falls back to
            // a square image.
            int height = cadImage.AbsWidth > 0 ? Math.Max(1, (int)Math.Round(width * cadImage.AbsHeight / cadImage.AbsWidth)) : width;
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(width, height))
            {
                using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
                {
                    // A new Bitmap starts out transparent, so it is cleared to white before
                    // drawing.
                    graphics.Clear(System.Drawing.Color.White);
                    cadImage.Draw(graphics, new System.Drawing.RectangleF(0, 0, width, height));
                }
                bitmap.Save(savePath, System.Drawing.Imaging.ImageFormat.Bmp);
            }
            cadImage.Dispose();
        }

        public static void LoadFile(string fileName)
        {
            lineGameObject = 0;

            // Each call creates a new "CAD" root object, and this method does not destroy the
            // previous root.
            sceneGameObject = new GameObject("CAD");
            CADEntityGameObjectList.Clear();

            if (fileName != null)
            {
                // The previous shared image is disposed before a new one replaces it.
                if (cadImage != null)
                {
                    cadImage.Dispose();
                    cadImage = null;
                }
                cadImage = CADImage.CreateImageByExtension(fileName);
            }

            cadImage.LoadFromFile(fileName);
            cadParams = new CADIterate();
            // Unit scale with a translation by minus the drawing centre, so the drawing is centred
            // on the origin.
            cadParams.matrix = new CADMatrix(new DPoint(1, 1, 1), (-1) * cadImage.Center);
            cadImage.Converter.AutoInsert = true;
            cadImage.BackgroundColor = System.Drawing.Color.Black;
            // Half the larger extent, for example 200 by 100 gives 100.
            Camera.main.orthographicSize = (float)(cadImage.AbsWidth > cadImage.AbsHeight ? cadImage.AbsWidth * 0.5 : cadImage.AbsHeight * 0.5);

            var entityCallback = new CADEntityProc(ReadCADEntities);
            var finishCallback = new CADEntityProc(FinishReadCADEntities);
            var cadLayers = cadImage.Converter.Iterate(entityCallback, finishCallback, cadParams);

            string tagNameBlock = "Block";

            // Blocks with no entities get no parent object.
            for (int g = 0; g < cadImage.Converter.Blocks.Count; g++)
            {
                CADBlock mCADBlock = (CADBlock)cadImage.Converter.Blocks[g];

                if (mCADBlock.Entities.Count > 0)
                {
                    GameObject blockGameObject = new GameObject(mCADBlock.Name);
                    blockGameObject.transform.SetParent(sceneGameObject.transform);
                    // Unity throws if the "Block" tag is not defined in the project's tag list.
                    blockGameObject.tag = tagNameBlock;

                    foreach (CADEntity child in mCADBlock.Entities)
                    {
                        // Find returns a default struct when nothing matches, so a null mCADEntity
                        // means the entity has no game object.
                        CADEntityGameObjectStruct mCADEntityGameObjectStruct = CADEntityGameObjectList.Find(x => x.mCADEntity == child);
                        if (mCADEntityGameObjectStruct.mCADEntity != null)
                        {
                            mCADEntityGameObjectStruct.mGameObject.transform.SetParent(blockGameObject.transform);
                        }
                    }
                }              
            }
        }

        public static void TaskLoadFile(string cadPath, Action<GameObject, ExceptionDispatchInfo> callback = null)
        {
            // The context is captured on the calling thread, so this call must come from a thread
            // that has one, such as Unity's main thread.
            SynchronizationContext mainContext = SynchronizationContext.Current;
            Task mTask = new Task(() =>
            {
                // The task only posts the work back, so LoadFile itself runs on the captured
                // context's thread.
                mainContext.Post(x =>
                {
                    try { LoadFile(cadPath); }
                    catch (Exception e)
                    {
                        // Without a callback, the exception is rethrown from the posted delegate
                        // on the context's thread.
                        if (callback == null) throw;
                        callback(null, ExceptionDispatchInfo.Capture(e));
                        return;
                    }

                    if (callback != null)
                        callback(sceneGameObject, null);
                    return;
                }, null);
                return;
            });
            mTask.Start();
        }
    }
}
