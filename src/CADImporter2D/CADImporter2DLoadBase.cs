/*
 * Turns parsed CAD entities into Unity GameObjects. ReadCADEntities is called once per entity and
 * dispatches on its type to an importer. Each importer runs the entity's points through the shared
 * cadParams matrix and builds a line mesh, a quad, a triangulated polygon or a TextMeshPro object
 * from them. It then colours the result and parents it under a per-layer group, or under the
 * "Texts" group for text, beneath sceneGameObject. The static fields hold that shared state, so
 * cadParams and sceneGameObject must be assigned before the first entity is read. Every object
 * that gets created is appended to CADEntityGameObjectList.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CADImport;
using TMPro;

namespace CADImporter2D {
    /// <summary>
    /// 类名：CAD文件加载基类
    /// 类描述：主要处理CAD文件加载相关逻辑
    /// </summary>
    public class CADImporter2DLoadBase : MonoBehaviour
    {
        public static int lineGameObject = 0;
        protected static CADImage cadImage;  
        /// <summary>
        /// Importers read matrix, angle, xScale, yScale and insert from this without a null check,
        /// so it has to be set up before any entity is imported.
        /// </summary>
        protected static CADIterate cadParams;
        /// <summary>
        /// Root under which the "Texts" group and the per-layer group objects are created on
        /// demand.
        /// </summary>
        protected static GameObject sceneGameObject;
        /// <summary>
        /// Only the text, hatch, line, spline and LWPolyline importers update this, so it holds the
        /// last object one of those produced, not necessarily the last object created.
        /// </summary>
        protected static GameObject currentConverterGameObject;
        /// <summary>
        /// Grows by one record per created object; its current Count becomes the next record's
        /// mIndex, so each mIndex equals the record's position in the list.
        /// </summary>
        protected static List<CADEntityGameObjectStruct> CADEntityGameObjectList = new List<CADEntityGameObjectStruct> ();

        /// <summary>
        /// 整个CAD文件解析完成一次回调
        /// </summary>
        /// <param name="sender"></param>
        /// <returns></returns>
        protected static bool FinishReadCADEntities(CADEntity sender)
        {
            // Does no work and returns true.
            return true;
        }

        /// <summary>
        /// CAD文件解析
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        protected static bool ReadCADEntities(CADEntity entity)
        {
            // Stays null for POINT, DIMENSION, VERTEX, BLOCK, TRACE, INSERT and any type not
            // listed, so those entities produce no record.
            GameObject gameObject = null;
            switch (entity.EntType)
            {
                case EntityType.LINE:
                    gameObject = ImportLine(entity as CADLine);
                    break;
                case EntityType.XLINE:
                    gameObject = ImportXLine(entity as CADXLine);
                    break;
                case EntityType.POINT:
                    // The point is transformed but the result is discarded, and no object is
                    // created.
                    ImportPoint(entity as CADPoint);
                    break;
                case EntityType.SOLID:
                    gameObject = ImportSolid(entity as CADSolid);
                    break;
                case EntityType.ELIPSE:
                    gameObject = ImportEllipse(entity as CADEllipse);
                    break;
                case EntityType.ARC:
                    gameObject = ImportArc(entity as CADArc);
                    break;
                case EntityType.CIRCLE:
                    gameObject = ImportCircle(entity as CADCircle);
                    break;
                case EntityType.SPLINE:
                    gameObject = ImportSpline(entity as CADSpline);
                    break;
                case EntityType.LEADER:
                    gameObject = ImportLeader(entity as CADLeader);
                    break;
                case EntityType.POLYLINE:
                    gameObject = ImportPolyLine(entity as CADPolyLine);
                    break;
                case EntityType.LWPOLYLINE:
                    gameObject = ImportLWPolyline(entity as CADLWPolyLine);
                    break;
                case EntityType.TEXT:
                    gameObject = ImportText(entity as CADText);
                    break;
                case EntityType.MTEXT:
                // MTEXT and ATTRIB share the text path and are cast to CADText like TEXT.
                case EntityType.ATTRIB:
                    gameObject = ImportText(entity as CADText);
                    break;
                case EntityType.HATCH:
                    gameObject = ImportHatch(entity as CADHatch);
                    break;
                case EntityType.DIMENSION:
                    ImportDimension(entity as CADDimension);
                    break;
                case EntityType.FACE3D:
                    gameObject = Import_3DFace(entity as CAD3dFace);
                    break;
                case EntityType.CURVEPOLYGON:
                    gameObject = ImportCurvePolygon(entity as CADCurvePolygon);
                    break;
                case EntityType.VERTEX:
                    break;
                case EntityType.BLOCK:
                    break;
                case EntityType.TRACE:
                    break;
                case EntityType.INSERT:
                    break;
            }
            // Only entities that produced an object are recorded, pairing the source entity with
            // its GameObject.
            if (gameObject != null) {
                CADEntityGameObjectStruct CADEntityGameObjectStruct = new CADEntityGameObjectStruct ();
                CADEntityGameObjectStruct.mIndex = CADEntityGameObjectList.Count;
                CADEntityGameObjectStruct.mCADEntity = entity;
                CADEntityGameObjectStruct.mGameObject = gameObject;
                CADEntityGameObjectList.Add (CADEntityGameObjectStruct);
            }
            // Returns true for every entity, whatever was imported.
            return true;
        }
        //标注
        static private void ImportDimension(CADDimension sender)
        {
            // Transforms the dimension's point and discards the result; no geometry is built for
            // dimensions.
            cadParams.matrix.PtXMat(sender.Point);
        }

        //点
        static private void ImportPoint(CADPoint sender)
        {
            cadParams.matrix.PtXMat(((CADCustomVertex)sender).Point);
        }

        /// <summary>
        /// 生成CAD文件上的文字
        /// </summary>
        /// <param name="sender"></param>
        /// <returns></returns>
        static private GameObject ImportText(CADText sender)
        {
            // Empty or null text yields null, so ReadCADEntities records nothing for it.
            if (string.IsNullOrEmpty(sender.Text)) {
                return null;
            }
            // Updates cadParams by reference before its matrix and xScale/yScale are read below,
            // so the position and box size use the adjusted values.
            CADConst.DoScale2D(ref cadParams);
            DPoint p1 = sender.StartPoint;
            DPoint tmp = cadParams.matrix.PtXMat(p1);
            // Each call instantiates the "Prefabs/Text" resource, which must carry TextMeshPro and
            // RectTransform components because both are fetched without checks.
            GameObject gameObject = Instantiate(Resources.Load("Prefabs/Text")) as GameObject;
            gameObject.name = "Text";
            gameObject.transform.position = new Vector3((float)tmp.X, (float)tmp.Y, (float)tmp.Z);
            if (sender.IsUnicodeText)
            {
                gameObject.GetComponent<TextMeshPro>().text = sender.UnicodeText;
            }
            else {
                gameObject.GetComponent<TextMeshPro> ().text = sender.Text;
            }
            RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
            // Entity rotation and the global cadParams.angle are added and applied about Z as
            // Euler degrees.
            rectTransform.transform.localEulerAngles = 
                new Vector3(0, 0, sender.Rotation + cadParams.angle);
            
            //取宽高的绝对值作为文本框大小
            float height = (float)Math.Abs (sender.Box.Height);
            // Uses whichever is smaller of Height and Box.Height, compared as signed values; for
            // example Box.Height 10 and Height 2.5 give a height of 2.5.
            if (sender.Height < sender.Box.Height) {
                height = (float)Math.Abs (sender.Height);
            }
            // Width is scaled by xScale and height by yScale, so a non-uniform 2D scale stretches
            // the text box accordingly.
            rectTransform.sizeDelta = 
                new Vector2 ((float)Math.Abs (sender.Box.Width * cadParams.xScale), height * cadParams.yScale);
            // Text is parented under the shared "Texts" group and never passed to
            // SetEntitiesLayer, so it does not end up under a layer object.
            SetTextsParent(gameObject);
            currentConverterGameObject = gameObject;
            SetEntitiesColor (sender, gameObject);
            return gameObject;
        }

        private static GameObject ImportHatch (CADHatch sender)
        {
            // ParsedLines is drawn with Lines topology, so consecutive points are taken in pairs,
            // each pair forming one hatch stroke.
            List<Vector3> points = new List<Vector3> ();
            if (sender.ParsedLines.Count > 0)
            {
                foreach (DPoint point in sender.ParsedLines) {
                    DPoint tmp = cadParams.matrix.PtXMat (point);
                    points.Add(new Vector3 ((float)tmp.X, (float)tmp.Y, (float)(tmp.Z)));

                }
            }           
            // An empty ParsedLines still produces an object, with a mesh that has no vertices.
            GameObject gameObject = CreateEdges (points, MeshTopology.Lines);
            gameObject.name = "Hatch_Line";
            currentConverterGameObject = gameObject;
            SetEntitiesColor(sender, gameObject);
            SetEntitiesLayer (sender.Layer, gameObject);
            return gameObject;
        }

        private static void SetTextsParent(GameObject textGameObject)
        {
            // Transform.Find looks only at direct children, so the "Texts" group is created once
            // under sceneGameObject and reused for every later text.
            Transform transform = sceneGameObject.transform.Find("Texts");
            if (transform == null)
            {
                GameObject gameObject = new GameObject("Texts");
                gameObject.transform.SetParent(sceneGameObject.transform);
                transform = gameObject.transform;
            }
            textGameObject.transform.SetParent(transform);
        }

        private static GameObject ImportLine(CADLine sender)
        {
            List<Vector3> points = new List<Vector3>();
            // When the line has DottedSingPts, those points are drawn as separate pairs with Lines
            // topology; otherwise a single segment from Point to Point1 is drawn.
            if (sender.DottedSingPts.Count > 0)
            {
                foreach (DPoint point in sender.DottedSingPts)
                {
                    DPoint tmp = cadParams.matrix.PtXMat(point);
                    points.Add(new Vector3((float)tmp.X, (float)tmp.Y, (float)(tmp.Z)));
                }
            }
            else {
                DPoint p1 = cadParams.matrix.PtXMat (sender.Point);
                Vector3 v1 = new Vector3 ((float)p1.X, (float)p1.Y, (float)p1.Z);
                DPoint p2 = cadParams.matrix.PtXMat (sender.Point1);
                Vector3 v2 = new Vector3 ((float)p2.X, (float)p2.Y, (float)p2.Z);
                points.Add (v1);
                points.Add (v2);
            }
            GameObject gameObject = CreateEdges(points, MeshTopology.Lines);
            gameObject.name = "Line";
            currentConverterGameObject = gameObject;
            SetEntitiesColor(sender, gameObject);
            SetEntitiesLayer (sender.Layer, gameObject);
            return gameObject;
        }

        static private GameObject ImportXLine(CADXLine sender)
        {
            // An XLine is drawn only as the finite segment between Point and Point1.
            DPoint p1 = cadParams.matrix.PtXMat(sender.Point);
            Vector3 v1 = new Vector3((float)p1.X, (float)p1.Y, (float)p1.Z);
            DPoint p2 = cadParams.matrix.PtXMat(sender.Point1);
            Vector3 v2 = new Vector3((float)p2.X, (float)p2.Y, (float)p2.Z);
            List<Vector3> points = new List<Vector3> ();
            points.Add (v1);
            points.Add (v2);
            GameObject gameObject = CreateEdges (points, MeshTopology.Lines);
            gameObject.name = "XLine";
            SetEntitiesColor(sender, gameObject);
            SetEntitiesLayer (sender.Layer, gameObject);
            return gameObject;
        }

        static private GameObject ImportLeader(CADLeader sender)
        {
            List<Vector3> tempList = new List<Vector3>();
            DPoint p;
            // Fit points and then control points go into one strip, so when both exist the strip
            // runs straight from the last fit point to the first control point.
            int num = sender.FitCount;
            if (num > 0)
            {
                for (int i = 0; i < num; i++)
                {
                    p = cadParams.matrix.PtXMat(sender.Fit[i]);
                    Vector3 v1 = new Vector3((float)p.X, (float)p.Y, (float)p.Z);
                    tempList.Add(v1);
                }
            }
            num = sender.ControlCount;
            if (num > 0)
            {
                for (int i = 0; i < num; i++)
                {
                    p = cadParams.matrix.PtXMat(sender.Controls[i]);
                    Vector3 v1 = new Vector3((float)p.X, (float)p.Y, (float)p.Z);
                    tempList.Add(v1);
                }
            }
           
            GameObject gameObject = CreateEdges (tempList, MeshTopology.LineStrip);
            gameObject.name = "Leader";
            SetEntitiesColor(sender, gameObject);
            SetEntitiesLayer (sender.Layer, gameObject);
            return gameObject;
        }

        static private GameObject ImportSpline(CADSpline sender)
        {
            // The spline is drawn from its DottedSingPoints as a connected strip; pFirst keeps the
            // first transformed point for closing.
            int num = sender.DottedSingPoints.Count;
            DPoint p;
            DPoint pFirst = new DPoint();
            List<Vector3> tempList = new List<Vector3>();
            for (int i = 0; i < num; i++)
            {
                DPoint p1 = sender.DottedSingPoints[i];
                p = cadParams.matrix.PtXMat(p1);
                if (i == 0)
                    pFirst = p;
                Vector3 v1 = new Vector3((float)p.X, (float)p.Y, (float)p.Z);
                tempList.Add(v1);
            }
            // For a closed spline the first point is appended again, so the strip ends where it
            // started; four points become five vertices.
            if (sender.Closed)//闭合第一点
            {
                Vector3 v1 = new Vector3((float)pFirst.X, (float)pFirst.Y, (float)pFirst.Z);
                tempList.Add(v1);
            }
            GameObject gameObject = CreateEdges(tempList, MeshTopology.LineStrip);
            gameObject.name = "Spline";
            currentConverterGameObject = gameObject;
            SetEntitiesColor(sender, gameObject);
            SetEntitiesLayer (sender.Layer, gameObject);
            return gameObject;
        }
        static private GameObject Import_3DFace(CAD3dFace sender)
        {
            // The four corners plus the first corner again make a five-vertex strip that outlines
            // the face without filling it.
            DPoint p1 = cadParams.matrix.PtXMat(sender.Point);
            Vector3 v1 = new Vector3((float)p1.X, (float)p1.Y, (float)p1.Z);
            DPoint p2 = cadParams.matrix.PtXMat(sender.Point1);
            Vector3 v2 = new Vector3((float)p2.X, (float)p2.Y, (float)p2.Z);
            DPoint p3 = cadParams.matrix.PtXMat(sender.Point2);
            Vector3 v3 = new Vector3((float)p3.X, (float)p3.Y, (float)p3.Z);
            DPoint p4 = cadParams.matrix.PtXMat(sender.Point3);
            Vector3 v4 = new Vector3((float)p4.X, (float)p4.Y, (float)p4.Z);
            List<Vector3> points = new List<Vector3>();
            points.Add(v1);
            points.Add(v2);
            points.Add(v3);
            points.Add(v4);
            points.Add(v1);
            GameObject gameObject = CreateEdges(points, MeshTopology.LineStrip);
            gameObject.name = "3dFace";
            SetEntitiesColor(sender, gameObject);
            SetEntitiesLayer (sender.Layer, gameObject);
            return gameObject;
        }

        static private GameObject ImportArc(CADArc sender)
        {
            // Arc points are drawn with Lines topology, so they are joined in pairs (0–1, 2–3, …)
            // rather than as a continuous strip.
            CADCollection<DPoint> dottedPoints = sender.DottedSingPoints;
            List<Vector3> tempList = new List<Vector3>();
            foreach (DPoint p1 in dottedPoints)
            {
                DPoint p = cadParams.matrix.PtXMat(p1);
                Vector3 v1 = new Vector3((float)p.X, (float)p.Y, (float)p.Z);
                tempList.Add(v1);
            }
            GameObject gameObject = CreateEdges(tempList, MeshTopology.Lines);
            gameObject.name = "Arc";
            SetEntitiesColor(sender, gameObject);
            SetEntitiesLayer (sender.Layer, gameObject);
            return gameObject;
        }

        static private GameObject ImportCircle(CADCircle sender)
        {
            // Like ImportArc, the circle's points are paired as separate segments by Lines
            // topology.
            CADCollection<DPoint> dottedPoints = sender.DottedSingPoints;
            List<Vector3> tempList = new List<Vector3>();
            foreach (DPoint p1 in dottedPoints)
            {
                DPoint p = cadParams.matrix.PtXMat(p1);
                Vector3 v1 = new Vector3((float)p.X, (float)p.Y, (float)p.Z);
                tempList.Add(v1);
            }
            GameObject gameObject = CreateEdges(tempList, MeshTopology.Lines);
            gameObject.name = "Circle";
            SetEntitiesColor(sender, gameObject);
            SetEntitiesLayer (sender.Layer, gameObject);
            return gameObject;
        }

        static private GameObject ImportEllipse(CADEllipse sender)
        {
            DPoint p1 = cadParams.matrix.PtXMat(sender.Point);          //椭圆位置
            float tmpStartParam = (float)sender.StartParam;  
            float tmpEndParam = (float)sender.EndParam;              //椭圆结束参数角度，每1度为一份
            // If the start and end angles are exactly 360 apart, the parameter range becomes a
            // full 0..360 sweep instead of StartParam..EndParam.
            if (Math.Abs(sender.EndAngle - sender.StartAngle) == 360)
            {
                tmpStartParam = 0;
                tmpEndParam = 360;
            }
            // Angle is in radians and becomes degrees because localEulerAngles below expects
            // degrees.
            float rotationDegrees = (float)(sender.Angle * 180 / Math.PI);       //椭圆旋转角度
            Vector3 ellipsePosition = new Vector3((float)p1.X, (float)p1.Y, (float)p1.Z);   //椭圆位置

            // Semi-axes are Radius and Radius*Ratio; for example Radius 4 and Ratio 0.5 give 4 and
            // 2. GetEllipsePosition builds the points about the origin without applying center or
            // rotation, so the next two lines place and rotate the object instead.
            GameObject gameObject = CreateEdges(GetEllipsePosition(ellipsePosition, (float)(sender.Radius), (float)(sender.Radius * sender.Ratio),
                rotationDegrees, tmpStartParam, tmpEndParam), MeshTopology.LineStrip);
            gameObject.transform.localPosition = ellipsePosition;
            gameObject.transform.localEulerAngles = new Vector3(0, 0, rotationDegrees);
            gameObject.name = "Ellipse";
            SetEntitiesColor(sender, gameObject);
            SetEntitiesLayer (sender.Layer, gameObject);
            return gameObject;
        }

        /// <summary>
        /// The four corners are handed straight to CreateQuads, which fills them as two triangles
        /// sharing the diagonal from the first to the fourth point.
        /// </summary>
        static private GameObject ImportSolid(CADSolid solid)
        {
            List<Vector3> points = new List<Vector3>();
            DPoint p1 = cadParams.matrix.PtXMat(solid.Point);
            points.Add(new Vector3((float)p1.X, (float)p1.Y, (float)p1.Z));
            DPoint p2 = cadParams.matrix.PtXMat(solid.Point1);
            points.Add(new Vector3((float)p2.X, (float)p2.Y, (float)p2.Z));
            DPoint p3 = cadParams.matrix.PtXMat(solid.Point2);
            points.Add(new Vector3((float)p3.X, (float)p3.Y, (float)p3.Z));
            DPoint p4 = cadParams.matrix.PtXMat(solid.Point3);
            points.Add(new Vector3((float)p4.X, (float)p4.Y, (float)p4.Z));

            GameObject gameObject = CreateQuads(points.ToArray());
            gameObject.name = "Solid";
            SetEntitiesColor(solid, gameObject);
            SetEntitiesLayer (solid.Layer, gameObject);
            return gameObject;
        }

        static GameObject ImportCurvePolygon(CADCurvePolygon sender)
        {
            // Each boundary becomes a flat x,y list of transformed coordinates; Z is dropped
            // because Earcut works in 2D.
            var polyPoints =  sender.Boundaries;
            List<CoordinatesList> coordinatesList = new List<CoordinatesList>();
            foreach(CADCollection<CAD2DPoint> item in polyPoints)
            {
                CoordinatesList coordinates = new CoordinatesList();
                coordinates.items = new List<double>();
                coordinates.isHoles = false;
                foreach (CAD2DPoint point in item)
                {
                    DPoint tmp = cadParams.matrix.PtXMat((DPoint)point);
                    coordinates.items.Add(tmp.X);
                    coordinates.items.Add(tmp.Y);
                    
                }
                coordinatesList.Add(coordinates);
            }
            // Boundary j counts as a hole of boundary i when every vertex of j tests inside i; for
            // example, an inner square with all 4 corners inside an outer square gives sameCount 4
            // == 8/2.
            for (int i = 0; i < coordinatesList.Count; i++)
            {
                for (int j = 0; j < coordinatesList.Count; j++)
                {
                    if (i != j)
                    {
                        List<double> testPoint = new List<double>();
                        int itemCount = coordinatesList[j].items.Count;
                        int sameCount = 0;
                        for (int x = 0; x < itemCount; x += 2)
                        {
                            testPoint.Clear();
                            testPoint.Add(coordinatesList[j].items[x + 0]);
                            testPoint.Add(coordinatesList[j].items[x + 1]);
                            if (ContainsPoint(coordinatesList[i].items, testPoint))
                            {
                                sameCount += 1;
                            }
                        }
                        if (sameCount == itemCount / 2)
                        {
                            coordinatesList[i].haveHoles = true;
                            coordinatesList[j].isHoles = true;
                            // List.Find returns the matching value or 0 when none matches, so this
                            // is true when j is not listed yet (and also when j is 0).
                            if (coordinatesList[i].holesIndex.Find(x => x == j) <= 0)
                            {
                                coordinatesList[i].holesIndex.Add(j);
                            }
                        }
                    }
                }
            }
            GameObject polygonGameObject = new GameObject();
            polygonGameObject.name = "CurvePolygon";
            if(coordinatesList.Count > 0)
            {
                // Only boundaries not marked as holes are meshed; their holes are appended to
                // them.
                for (int i = 0; i < coordinatesList.Count; i++)
                {
                    if (!coordinatesList[i].isHoles)
                    {
                        // items is the boundary's own list, so the hole coordinates are appended
                        // to it in place.
                        List<double> items = coordinatesList[i].items;
                        List<int> holeIndices = new List<int>();
                        if (coordinatesList[i].haveHoles)
                        {
                            for (int j = 0; j < coordinatesList[i].holesIndex.Count; j++)
                            {
                                // Each hole's start is recorded as a vertex index, not a
                                // coordinate index; an outer ring of 4 points (8 doubles) gives
                                // the first hole a start of 4.
                                holeIndices.Add(items.Count / 2);
                                items.AddRange(coordinatesList[coordinatesList[i].holesIndex[j]].items);
                            }
                        }
                        GameObject temp = CreatePoly(items, holeIndices);
                        temp.name = "CurvePolygon";
                        SetEntitiesColor(sender, temp);
                        temp.transform.SetParent(polygonGameObject.transform);
                    }
                }
            }
            // All child polygons are merged into a single mesh on polygonGameObject, and the
            // children are destroyed.
            CombineMesh(polygonGameObject);
            Vector3 local = polygonGameObject.transform.localScale;
            // Negating the Z scale mirrors the merged mesh along Z.
            polygonGameObject.transform.localScale = new Vector3(local.x, local.y, -local.z);
            SetEntitiesLayer(sender.Layer, polygonGameObject);
            return polygonGameObject;
        }

        /// <summary>
        /// Working record for one boundary: items is the flat x,y list, isHoles marks it as lying
        /// inside another boundary, and haveHoles/holesIndex list the boundaries found inside it.
        /// </summary>
        [System.Serializable]
        public class CoordinatesList
        {
            public bool isHoles;
            public bool haveHoles;
            public List<double> items = new List<double>();
            public List<int> holesIndex = new List<int>();
        }

        /// <summary>
        /// Even-odd ray test: each edge crossed by a ray from p toward +x flips inside. The
        /// half-open y check counts a vertex once and skips horizontal edges, so the division never
        /// has pj.y == pi.y. For square (0,0),(2,0),(2,2),(0,2) and p (1,1), only the edge at x=2
        /// lies to the right, so the result is true.
        /// </summary>
        public static bool ContainsPoint(Vector2[] polyPoints, Vector2 p)
        {
            var j = polyPoints.Length - 1;
            var inside = false;
            for (int i = 0; i < polyPoints.Length; j = i++)
            {
                var pi = polyPoints[i];
                var pj = polyPoints[j];
                if (((pi.y <= p.y && p.y < pj.y) || (pj.y <= p.y && p.y < pi.y)) &&
                (p.x < (pj.x - pi.x) * (p.y - pi.y) / (pj.y - pi.y) + pi.x))
                    inside = !inside;
            }
            return inside;
        }

        public static bool ContainsPoint(List<double> polyPoints, List<double> p)
        {
            // Same test on a flat x,y list; j starts at the last vertex so the closing edge back
            // to the first vertex is included.
            var j = polyPoints.Count/2 - 1;
            var inside = false;
            for (int i=0;i< polyPoints.Count/2; j = i++)
            {
                var pix = polyPoints[i*2];
                var piy = polyPoints[i * 2+1];
                var pjx = polyPoints[j*2] ;
                var pjy = polyPoints[j*2+1];
                // p[0] and p[1] are the test point's x and y; points exactly on an edge can be
                // classed either way.
                if (((piy <= p[1] && p[1] < pjy) || (pjy <= p[1] && p[1] < piy)) &&
                (p[0] < (pjx - pix) * (p[1] - piy) / (pjy - piy) + pix))
                    inside = !inside;
            }
            return inside;
        }

        static void CombineMesh (GameObject root)
        {
            // Materials are taken from the child renderers, and only the first one is kept for the
            // merged mesh.
            MeshRenderer[] meshRenderers = root.GetComponentsInChildren<MeshRenderer> ();
            Material[] material = new Material[meshRenderers.Length];

            for (int i = 0; i < meshRenderers.Length; i++){
                material [i] = meshRenderers [i].sharedMaterial;
            }
            MeshFilter[] meshFilter = root.GetComponentsInChildren<MeshFilter> ();
            CombineInstance[] combine = new CombineInstance[meshRenderers.Length];

            for (int i = 0; i < meshFilter.Length; i++)
            {
                combine [i].mesh = meshFilter [i].sharedMesh;
                // localToWorldMatrix bakes each child's world transform into the combined
                // vertices, so the result matches the children only while the root sits at the
                // identity transform.
                combine [i].transform = meshFilter [i].transform.localToWorldMatrix;
                // The source children are deactivated here and destroyed at the end, leaving only
                // the root's combined mesh visible.
                meshFilter [i].gameObject.SetActive (false);
            }
            MeshFilter rootFilter = root.transform.GetComponent<MeshFilter>();
     		if (rootFilter == null){
     			rootFilter = root.AddComponent<MeshFilter> ();
     		}
     		rootFilter.mesh = new Mesh();
            // mergeSubMeshes is true, so all parts end up in one submesh drawn with a single
            // material.
            root.transform.GetComponent<MeshFilter> ().mesh.CombineMeshes (combine, true);
            root.transform.gameObject.SetActive (true);
            MeshRenderer rootRenderer = root.transform.GetComponent<MeshRenderer> ();

     		if (rootRenderer == null)
     		{
     			rootRenderer = root.gameObject.AddComponent<MeshRenderer> ();
            }
            rootRenderer.sharedMaterial = material [0];

            // Children are destroyed from the last index down so the remaining indices stay valid
            // while removing.
            for (int i = root.transform.childCount - 1; i >= 0; --i){
                GameObject.DestroyImmediate (root.transform.GetChild (i).gameObject);
            }
        }

        static private GameObject ImportPolyLine(CADPolyLine sender)
        {
            // Vertices come from Entities cast to CADVertex. Both branches transform the point the
            // same way, so every vertex, including one at the origin, goes into the strip in
            // order.
            int count = sender.Count;
            List<Vector3> tempList = new List<Vector3>();
            for (int i = 0; i < count; i++)
            {
                DPoint p1;
                CADVertex vertex = (CADVertex)sender.Entities[i];
                Vector3 v1 = new Vector3((float)vertex.Point.X, (float)vertex.Point.Y, (float)vertex.Point.Z);
                if (v1 != Vector3.zero)
                {
                    p1 = cadParams.matrix.PtXMat(vertex.Point);
                    v1 = new Vector3((float)p1.X, (float)p1.Y, (float)p1.Z);
                    tempList.Add(v1);
                }
                else
                {
                    DPoint p = cadParams.matrix.PtXMat(vertex.Point);
                    tempList.Add(new Vector3((float)p.X, (float)p.Y, (float)p.Z));
                }
            }
            GameObject gameObject = CreateEdges(tempList, MeshTopology.LineStrip);
            gameObject.name = "PolyLine";
            SetEntitiesColor(sender, gameObject);
            SetEntitiesLayer(sender.Layer, gameObject);
            return gameObject;
        }

        static private GameObject ImportLWPolyline(CADLWPolyLine sender)
        {
            // Same strip-building as ImportSpline, applied to the lightweight polyline's
            // DottedSingPoints.
            int num = sender.DottedSingPoints.Count;
            DPoint p;
            DPoint pFirst = new DPoint();
            List<Vector3> tempList = new List<Vector3>();
            for (int i = 0; i < num; i++)
            {
                DPoint p1 = sender.DottedSingPoints[i];
                p = cadParams.matrix.PtXMat(p1);
                if (i == 0)
                    pFirst = p;
                Vector3 v1 = new Vector3((float)p.X, (float)p.Y, (float)p.Z);
                tempList.Add(v1);
            }
            // A closed polyline gets its first point appended so the strip closes the last
            // segment.
            if (sender.Closed)//闭合第一点
            {
                Vector3 v1 = new Vector3((float)pFirst.X, (float)pFirst.Y, (float)pFirst.Z);
                tempList.Add(v1);
            }
            GameObject gameObject = CreateEdges(tempList, MeshTopology.LineStrip);
            gameObject.name = "LWPolyline";
            currentConverterGameObject = gameObject;
            SetEntitiesColor(sender, gameObject);
            SetEntitiesLayer (sender.Layer, gameObject);
            return gameObject;
        }

        static private void SetEntitiesColor(CADEntity sender, GameObject gameObject)
        {
            // The colour is resolved with cadParams.insert as context and converted to a Unity
            // Color.
            Color color = ApplicationConstants.GetUnityColor(CADConst.EntColor(sender, cadParams.insert));
            if (gameObject.GetComponent<MeshRenderer>() != null)
            {
                // Reading .material gives this renderer its own material instance, so the colour
                // change does not affect the shared LineMat asset. The colour is also written to
                // "_FaceColor" for shaders that read that property.
                gameObject.GetComponent<MeshRenderer>().material.color = color;
                gameObject.GetComponent<MeshRenderer>().material.SetColor ("_FaceColor", color);
            }
            if (gameObject.GetComponent<TextMeshPro>() != null) {
                // Text objects carry TextMeshPro rather than a MeshRenderer check path, so their
                // colour goes through faceColor.
                gameObject.GetComponent<TextMeshPro>().faceColor = color;
            }
        }

        static private void SetEntitiesLayer(CADLayer layer, GameObject gameObject)
        {
            // With a null layer the object keeps whatever parent it already had.
            if (layer != null) {
                string layerName = layer.Name;    
                // Lookup uses the path "CAD/<layer>", so an existing group is found only when it
                // sits under a root object named "CAD"; otherwise a new group is created under
                // sceneGameObject.
                GameObject temp = GameObject.Find("CAD/" + layerName);
                if (temp == null) {
                    temp = new GameObject(layerName);
                    temp.transform.SetParent(sceneGameObject.transform);
                }
                gameObject.transform.SetParent(temp.transform);
            }
        }

        /// <summary>
        /// Indices are simply 0..n-1, so Lines topology pairs consecutive points while LineStrip
        /// joins each point to the next.
        /// </summary>
        static GameObject CreateEdges(List<Vector3> pos, MeshTopology lineType = MeshTopology.Lines)
        {
            GameObject gameObject = new GameObject
            {
                transform = { localPosition = Vector3.zero, localEulerAngles = Vector3.zero }
            };
            MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
            Mesh mesh = CreateLineMesh(pos, lineType);
            meshFilter.mesh = mesh;
            gameObject.AddComponent<MeshRenderer>().material = 
                Resources.Load<Material> ("Materials/LineMat");
            return gameObject;
        }


        static GameObject CreateQuads(Vector3[] vertices)
        {
            var gameObject = new GameObject();
            Mesh mesh = new Mesh();
            // 32-bit indices allow meshes with more than 65535 vertices.
            mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            mesh.vertices = vertices;
            // Triangles (0,3,1) and (0,2,3) cover the four corners using the diagonal from vertex
            // 0 to vertex 3.
            mesh.triangles = new int[] { 0, 3, 1, 0, 2, 3 };
            gameObject.AddComponent<MeshFilter>().mesh = mesh;
            gameObject.AddComponent<MeshRenderer>().material = 
                Resources.Load<Material>("Materials/LineMat");
            return gameObject;
        }

        static GameObject CreatePoly(List<Vector3> vertexes)
        {
            GameObject gameObject = new GameObject
            {
                transform = { localPosition = Vector3.zero, localEulerAngles = Vector3.zero }
            };
            // Triangulates the outline with Triangulator and uses its indices directly on the same
            // vertex array.
            Triangulator triangulator = new Triangulator(vertexes.ToArray());
            int[] tris = triangulator.Triangulate();
            MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
            Mesh mesh = new Mesh
            {
                vertices = vertexes.ToArray(),
                triangles = tris
            };
            meshFilter.mesh = mesh;
            gameObject.AddComponent<MeshRenderer>().material = Resources.Load<Material>("Materials/LineMat");
            return gameObject;
        }

        static GameObject CreatePoly(List<double> coordinates, List<int> holes)
        {
            GameObject gameObject = new GameObject();
            gameObject.transform.localPosition = Vector3.zero;
            gameObject.transform.localEulerAngles = Vector3.zero;
            // Earcut returns triangle indices into the flat coordinate list, where vertex k is
            // (coordinates[2k], coordinates[2k+1]) and holes holds each hole's starting vertex.
            List<int> tris = Earcut.Tessellate(coordinates, holes);
            List<Vector3> vertexes = new List<Vector3>(coordinates.Count / 2);
            List<Vector2> vertexes2d = new List<Vector2>(coordinates.Count / 2);
            for (var i = 0; i < coordinates.Count; i += 2)
            {
                var x = coordinates[i];
                var y = coordinates[i + 1];
                vertexes2d.Add(new Vector2((float) x, (float) y));
            }
            // Vertices are placed at z = 0 in the same order, so Earcut's indices address them
            // directly.
            for (var i = 0; i < coordinates.Count; i += 2)
            {
                var x = coordinates[i];
                var y = coordinates[i + 1];
                var pos = new Vector3((float) x, (float) y, 0);
                vertexes.Add(pos);
            }
            Mesh mesh = new Mesh();
            mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            mesh.SetVertices(vertexes);
            // The final true recalculates bounds from the new vertices.
            mesh.SetIndices(tris, MeshTopology.Triangles, 0, true);
            gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            gameObject.AddComponent<MeshRenderer>().material = Resources.Load<Material>("Materials/LineMat");
            return gameObject;
        }

        static Mesh CreateMesh(List<double> coordinates, List<int> holes)
        {
            // Same tessellation as the CreatePoly overload for coordinates and holes, but returns
            // only the Mesh, with no GameObject or material.
            List<int> tris = Earcut.Tessellate(coordinates, holes);
            List<Vector3> vertexes = new List<Vector3>(coordinates.Count / 2);
            List<Vector2> vertexes2d = new List<Vector2>(coordinates.Count / 2);
            for (var i = 0; i < coordinates.Count; i += 2)
            {
                var x = coordinates[i];
                var y = coordinates[i + 1];
                vertexes2d.Add(new Vector2((float)x, (float)y));
            }
            for (var i = 0; i < coordinates.Count; i += 2)
            {
                var x = coordinates[i];
                var y = coordinates[i + 1];
                var pos = new Vector3((float)x, (float)y, 0);
                vertexes.Add(pos);
            }
            Mesh mesh = new Mesh();
            mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            mesh.SetVertices(vertexes);
            mesh.SetIndices(tris, MeshTopology.Triangles, 0, true);
            return mesh;
        }

        public static Mesh CreateLineMesh(List<Vector3> vertices, MeshTopology lineType = MeshTopology.Lines)
        {
            // Identity indices, so the topology alone decides how the vertices connect.
            int[] indices = new int[vertices.Count];
            for (int i = 0; i < vertices.Count; i++) {
                indices[i] = i;
            }
            Mesh mesh = new Mesh();
            mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            mesh.SetVertices(vertices);
            mesh.SetIndices(indices, lineType, 0);
            return mesh;
        }

        //根据圆心、半径和起止角度计算圆弧上的点
        static List<Vector3> GetArcPosition(Vector3 center, float radius,
            float startAngle, float endAngle, float xScale,float yScale)
        {
            List<Vector3> list = new List<Vector3>();
            // The end is lifted by 360 so that a range crossing zero still runs forward; 350 to 10
            // becomes 350 to 370.
            if (endAngle < startAngle)          //EndParam < StartParam只在bulge < 0的情况下出现
            {
                endAngle += 360;
            }
            // Steps 1 degree at a time from the start angle.
            for (float angle = startAngle; angle <= endAngle; angle += 1)
            {
                Vector3 position = GetAnglePosition(angle * Mathf.PI / 180, radius,xScale,yScale);
                list.Add(center + position);
            }
            // The end point is always added as well, so a span such as 0 to 90.5 ends exactly at
            // 90.5; when the span is whole, the end point appears twice.
            list.Add(center + GetAnglePosition(endAngle * Mathf.PI / 180, radius, xScale, yScale));
            return list;
        }

        //传入弧度算坐标
        static Vector3 GetAnglePosition(float angle, float radius,float xScale,float yScale)
        {
            // Separate x and y scales turn the circle into an axis-aligned ellipse when they
            // differ.
            float x = radius * Mathf.Cos(angle) * xScale;
            float y = radius * Mathf.Sin(angle) * yScale;
            return new Vector3(x, y, 0);
        }

        //传入弧度算坐标
        Vector3 GetAnglePosition(float angle, float radius)
        {
            // Same as the static overload with both scales fixed at 1.
            float x = radius * Mathf.Cos(angle);
            float y = radius * Mathf.Sin(angle);
            return new Vector3(x, y, 0);
        }

        //根据指定轴画椭圆
        static List<Vector3> GetEllipsePosition(Vector3 center, 
            float majorAxis,float minorAxis,float rotation,
            float startAngle, float endAngle)
        {
            List<Vector3> verts = new List<Vector3>();
            // The same wrap as GetArcPosition keeps a sweep across zero moving forward.
            if (endAngle < startAngle)
            {
                endAngle += 360;
            }
            // Points are produced per whole degree about the origin; the end is included only when
            // the span is a whole number. A 0 to 360 sweep gives 361 points whose first and last
            // coincide, closing the strip.
            for (float theta = startAngle; theta <= endAngle; theta += 1)
            {
                float angle = theta * Mathf.PI / 180f;
                float x = majorAxis * Mathf.Cos(angle);
                float y = minorAxis * Mathf.Sin(angle);
                verts.Add(new Vector3(x, y, 0));
            }
            return verts;
        }
        
        /// <summary>
        /// CAD实体渲染图片成 unity GameObject的名称和引用对应表
        /// </summary>
        public struct CADEntityGameObjectStruct
        {
            /// <summary>
            /// The entity that produced the object.
            /// </summary>
            public CADEntity mCADEntity;
            /// <summary>
            /// The object created for it by ReadCADEntities.
            /// </summary>
            public GameObject mGameObject;
            /// <summary>
            /// Position of this record in CADEntityGameObjectList at the time it was added.
            /// </summary>
            public int mIndex;
        }
    }
}
