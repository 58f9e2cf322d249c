/*
 * Loads a bundled drawing when the scene starts, then runs two coroutines that each wait two
 * seconds before writing a PDF and a bitmap beside the source file, both built from the same
 * stored path.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Windows;
using UnityEngine.UI;
using Ookii.Dialogs;

namespace CADImporter2D.Example
{
    public class TaskSimpleRuningImport_03 : MonoBehaviour
    {
        /// <summary>
        /// Set once in Start before either coroutine begins, and read by both coroutines only after
        /// their wait.
        /// </summary>
        private string cadPath;

        void Start()
        {
            //get the file path
            cadPath = Application.streamingAssetsPath + "/CADFiles/Machinist Jack.dwg";

            //call the method to load cad file.
            CADImporter2DLoad.TaskLoadFile(cadPath, null);
            //call the method to delay save pdf.
            StartCoroutine(ToPdf());

            //call the method to delay save bmp.
            StartCoroutine(SaveToBmp());
        }

        //method to delay save pdf.
        IEnumerator ToPdf()
        {
            // Both coroutines start in the same frame with the same delay, so the two exports run
            // at about the same time, not one after the other.
            yield return new WaitForSeconds(2);
            string outputFilePath = Application.streamingAssetsPath + "/CADFiles/Machinist Jack.pdf";
            CADImporter2DLoad.SaveToPdf(cadPath, outputFilePath);
        }

        //method to delay save bmp.
        IEnumerator SaveToBmp()
        {
            yield return new WaitForSeconds(2);
            string outputFilePath = Application.streamingAssetsPath + "/CADFiles/Machinist Jack_1111.bmp";

            //call method to save to bmp
            CADImporter2DLoad.SaveToBmp(cadPath, outputFilePath, 2048);
        }

    }
}
