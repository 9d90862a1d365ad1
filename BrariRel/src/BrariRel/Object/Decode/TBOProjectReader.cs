/*
 * Builds a block list for a project folder and then resolves each block's background, drawing and
 * audio file paths inside that folder. Read checks that the folder exists, then ReadProject picks
 * a source: the Init.CLD sequence file when it is present, otherwise a scan that pairs each .pmd
 * drawing file with a same-named image and audio file. The resulting Count and DataCollection are
 * copied onto this instance, so the path getters return null until a Read has succeeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BrariRel.Object.Decode
{
    /// <summary>
    /// TBO Project file Reader
    /// </summary>
    public class TBOProjectReader : ProjectFrame
    {
        /// <summary>
        /// プロジェクトのパス
        /// </summary>
        public string ProjectPath { get; private set; }

        /// <summary>
        /// constructor
        /// </summary>
        public TBOProjectReader() { ProjectPath = string.Empty; }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="projpath">プロジェクトのパス</param>
        public TBOProjectReader(string projpath) { ProjectPath = projpath; }

        /// <summary>
        /// プロジェクトファイルを読み取る
        /// </summary>
        /// <returns>true:success. false:failure.</returns>
        public bool Read()
        {
            // A missing folder returns false without touching Count or DataCollection, so results
            // from an earlier Read stay in place.
            if (Directory.Exists(ProjectPath) == false) return false;

            var result = ReadProject(ProjectPath);

            Count = result.Count;
            DataCollection = result.DataCollection;

            return true;
        }

        /// <summary>
        /// プロジェクトファイルを読み取る
        /// </summary>
        /// <param name="projpath">プロジェクトのパス</param>
        /// <returns>true:success. false:failure.</returns>
        public bool Read(string projpath)
        {
            ProjectPath = projpath;

            return Read();
        }

        /// <summary>
        /// 背景ファイルのパスを取得する
        /// </summary>
        /// <param name="num">ブロック番号</param>
        /// <returns>背景ファイルのパス</returns>
        public string GetBackgroundPath(int num)
        {
            // Count bounds the index; before any successful Read it is 0, so every number yields
            // null.
            if (num < 0 || num >= Count) return null;

            return Path.Combine(ProjectPath, DataCollection[num].BackgroundName);
        }

        /// <summary>
        /// 描画ファイルのパスを取得する
        /// </summary>
        /// <param name="num">ブロック番号</param>
        /// <returns>描画ファイルのパス</returns>
        public string GetDrawingPath(int num)
        {
            if (num < 0 || num >= Count) return null;

            return Path.Combine(ProjectPath, DataCollection[num].DrawingName);
        }

        /// <summary>
        /// 音声ファイルのパスを取得する
        /// </summary>
        /// <param name="num">ブロック番号</param>
        /// <returns>音声ファイルのパス</returns>
        public string GetAudioPath(int num)
        {
            if (num < 0 || num >= Count) return null;

            return Path.Combine(ProjectPath, DataCollection[num].AudioName);
        }

        /// <summary>
        /// プロジェクトファイルを読み取る
        /// </summary>
        /// <param name="projpath">プロジェクトのパス</param>
        /// <returns>プロジェクト情報</returns>
        public static ProjectFrame ReadProject(string projpath)
        {
            var seqPath = Path.Combine(projpath, TBOCommons.TBO_SEQUENCE);
            if (File.Exists(seqPath)) return ReadProjectFromSequence(seqPath);

            return ReadProjectFromName(projpath);
        }

        /// <summary>
        /// 初期化ファイルからプロジェクトファイルを読み取る
        /// </summary>
        /// <param name="seqpath">初期化ファイルのパス</param>
        /// <returns>プロジェクト情報</returns>
        private static ProjectFrame ReadProjectFromSequence(string seqpath)
        {
            // The whole file is loaded into memory and decoded as Shift-JIS, then read in records
            // of four lines: number, background name, drawing name and audio name.
            using (var cMStream = new MemoryStream(File.ReadAllBytes(seqpath)))
            using (var cSRead = new StreamReader(cMStream, TBOCommons.TBO_ENCODE))
            {
                var tmp = new List<ProjectData>();

                while (cSRead.EndOfStream == false)
                {
                    var pdata = new ProjectData();

                    try
                    {
                        // A first line that is not an integer ends parsing, and the records read
                        // so far are kept. A record cut short by the end of the file is still
                        // added, with its missing names left null.
                        pdata.Number = int.Parse(cSRead.ReadLine());
                        pdata.BackgroundName = cSRead.ReadLine();
                        pdata.DrawingName = cSRead.ReadLine();
                        pdata.AudioName = cSRead.ReadLine();
                        tmp.Add(pdata);
                    }
                    catch (FormatException) { break; }

                }

                return new ProjectFrame() { Count = tmp.Count, DataCollection = tmp };
            }
        }

        /// <summary>
        ///　ファイル名からプロジェクトファイルを読み取る
        /// </summary>
        /// <param name="projpath">プロジェクトのパス</param>
        /// <returns>プロジェクト情報</returns>
        private static ProjectFrame ReadProjectFromName(string projpath)
        {
            var tmp = new List<ProjectData>();

            // Each .pmd file in the top folder seeds one block. For example, lesson.pmd with
            // lesson.png and lesson.wav becomes a block with all three names, while the ".*"
            // pattern also returns lesson.pmd itself, which matches neither list and is ignored.
            foreach (var drawingFile in Directory.EnumerateFiles(projpath, $"*{TBCommons.TB_DEXTENSION}", SearchOption.TopDirectoryOnly))
            {
                var pData = new ProjectData();

                pData.DrawingName = Path.GetFileName(drawingFile);

                foreach (var mediaFile in Directory.EnumerateFiles(projpath, $"{Path.GetFileNameWithoutExtension(drawingFile)}.*", SearchOption.TopDirectoryOnly))
                {
                    var ext = Path.GetExtension(mediaFile);
                    // Extensions are compared exactly against the lists, so case must match. A
                    // later image or audio file replaces an earlier one until both have been
                    // found.
                    if (TBCommons.TB_IEXTENSIONS.Contains(ext)) pData.BackgroundName = Path.GetFileName(mediaFile);
                    else if (TBCommons.TB_AEXTENSIONS.Contains(ext)) pData.AudioName = Path.GetFileName(mediaFile);

                    if (pData.IsCompleted()) break;
                }

                // Blocks lacking an image or an audio file are dropped, and Number stays 0 for
                // every block built this way.
                if (pData.IsCompleted()) tmp.Add(pData);
            }

            return new ProjectFrame() { Count = tmp.Count, DataCollection = tmp };
        }
    }
}
