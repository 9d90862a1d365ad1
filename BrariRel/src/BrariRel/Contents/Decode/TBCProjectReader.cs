/*
 * Loads a project's block list from a project directory into this ProjectFrame's Count and
 * DataCollection. If the top level of the directory holds any file with the project extension, the
 * first one enumerated is parsed as a line-based listing of blocks with chapter, link and answer
 * data. Otherwise, one entry is made for each block file found there, named after the file.
 * GetBlockPath then maps an entry index back to its block file in the same directory, relying on
 * the Count and DataCollection set by Read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace BrariRel.Contents.Decode
{
    using BrariRelCodec.BrariRel.Contents.Data;

    /// <summary>
    /// TBC Viewer ProjectReader
    /// .tbcファイル(TBC_DATADIR)よりProject情報を取得する。
    /// </summary>
    public class TBCProjectReader : ProjectFrame
    {
        /// <summary>
        /// .tbcファイルパス
        /// </summary>
        public string ProjectPath { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TBCProjectReader()
        {
            // An empty path makes Read return false until a path is given.
            ProjectPath = string.Empty;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="projpath">Projectパス</param>
        public TBCProjectReader(string projpath)
        {
            ProjectPath = projpath;
        }

        /// <summary>
        /// Project情報読み込み
        /// </summary>
        /// <returns>true:success,false:failed</returns>
        public bool Read()
        {
            // A missing directory gives false; errors while reading an existing directory are
            // thrown rather than reported through the result.
            if (!Directory.Exists(ProjectPath)) { return false; }

            var pf = ReadProject(ProjectPath);
            Count = pf.Count;
            DataCollection = pf.DataCollection;
            return true;
        }

        /// <summary>
        /// Project情報読み込み
        /// </summary>
        /// <param name="projpath">.pdataパス</param>
        /// <returns>true:success,false:failed</returns>
        public bool Read(string projpath)
        {
            // The new path is kept even when the read that follows fails.
            ProjectPath = projpath;
            return Read();
        }

        /// <summary>
        /// .tbcファイルのパスの取得
        /// </summary>
        /// <param name="num">block list番号</param>
        /// <returns>.tbcファイル(.tbc)のフルパス</returns>
        public string GetBlockPath(int num)
        {
            // Out-of-range indexes give null; with Count 3, num 3 or -1 gives null. An index in
            // range, such as num 1, gives ProjectPath joined with that entry's BlockName plus the
            // block extension.
            if (num < 0 || num >= Count) { return null; }
            return Path.Combine(ProjectPath, DataCollection[num].BlockName + TBCCommons.TBC_BLOCKEXT);
        }

        /// <summary>
        /// .tbcファイルよりProject情報読み込み
        /// </summary>
        /// <param name="projpath">Projectパス</param>
        /// <returns>プロジェクト情報</returns>
        public static ProjectFrame ReadProject(string projpath)
        {
            // Only the top directory is searched. When any project file exists, only the first one
            // enumerated is used and block files are not scanned.
            var pdatas = Directory.EnumerateFiles(projpath, string.Format("*{0}", TBCCommons.TBC_PROJECTEXT), SearchOption.TopDirectoryOnly).ToList();
            if (0 < pdatas.Count) {
                // 編集サイトよりエクスポートした.pdataより読み込み
                return ReadProjectFromPdata(pdatas[0]);
            } else {
                // ビューアプロジェクトフォルダ内の.tbcファイルより読み込み
                return ReadProjectFromBlock(projpath);
            }
        }

        /// <summary>
        /// .pdataファイルよりProject情報読み込み
        /// </summary>
        /// <param name="pdatapath">.pdataパス</param>
        /// <returns>プロジェクト情報</returns>
        private static ProjectFrame ReadProjectFromPdata(string pdatapath)
        {
            ProjectFrame pf = new ProjectFrame();

            // The whole file is read into memory first, so the file is closed before parsing
            // starts.
            var mdata = File.ReadAllBytes(pdatapath);
            using (MemoryStream ms = new MemoryStream(mdata))
            using (StreamReader sr = new StreamReader(ms, TBCCommons.PDATA_ENCODE))
            {
                // The first line is the block count, and each block then takes exactly seven lines
                // in the order below. A missing or non-numeric count line makes int.Parse throw.
                pf.Count = int.Parse(sr.ReadLine());
                List<ProjectData> rdata = new List<ProjectData>(pf.Count);
                for (var index = 0; index < pf.Count; index++)
                {
                    ProjectData pj = new ProjectData();

                    pj.BlockName = sr.ReadLine();
                    // The type line is parsed as a byte, and that number is cast to BlockCategory
                    // as is.
                    pj.Type = (BlockCategory)Convert.ToByte(sr.ReadLine());
                    pj.ChapterName = sr.ReadLine();
                    pj.LinkName = sr.ReadLine();
                    pj.LinkAddress = sr.ReadLine();
                    // Empty answer lines give null rather than empty lists.
                    pj.AnswerRects = GetAnswerRects(sr.ReadLine());
                    pj.AnswerGroups = GetAnswerGroups(sr.ReadLine());

                    rdata.Add(pj);
                }
                pf.DataCollection = rdata;
            }

            return pf;
        }

        /// <summary>
        /// Blockフォルダの.tbcよりProject情報読み込み
        /// </summary>
        /// <param name="projpath">Projectパス</param>
        /// <returns>プロジェクト情報</returns>
        private static ProjectFrame ReadProjectFromBlock(string projpath)
        {
            List<ProjectData> datas = new List<ProjectData>();
            foreach (var fpath in Directory.EnumerateFiles(projpath, string.Format("*{0}", TBCCommons.TBC_BLOCKEXT), SearchOption.TopDirectoryOnly))
            {
                ProjectData pdata = new ProjectData();
                // Entries follow the file enumeration order. Projects built from block files carry
                // no chapter, link or answer data, and every block is typed Common.
                pdata.BlockName = Path.GetFileNameWithoutExtension(fpath);
                pdata.Type = BlockCategory.Common;
                pdata.ChapterName = string.Empty;
                pdata.LinkName = string.Empty;
                pdata.LinkAddress = string.Empty;
                pdata.AnswerRects = null;
                pdata.AnswerGroups = null;
                datas.Add(pdata);
            }

            return
                new ProjectFrame() {
                    Count = datas.Count,
                    DataCollection = datas
                };
        }

        /// <summary>
        /// csv形式の解答エリアより回答範囲を取得
        /// ※startx-starty-endx-endy,startx-starty-endx-endy,...
        /// </summary>
        /// <param name="areacsv">回答範囲(answer area csv)</param>
        /// <returns>回答範囲</returns>
        private static IList<Rect> GetAnswerRects(string areacsv)
        {
            // A null or empty line gives null, so blocks without answer areas have null
            // AnswerRects.
            if (string.IsNullOrEmpty(areacsv)) { return null; }

            List<Rect> rects = new List<Rect>();
            // Rect(Point, Point) spans both corners in either order, so a first point below or to
            // the right of the second still gives a valid rect.
            foreach (var rectstr in areacsv.Split(','))
            {
                var pos = rectstr.Split('-');
                // Each entry needs four '-'-separated numbers, so values cannot be negative, and
                // they are parsed with the current culture. "10-20-110-70,5-5-50-50" gives two
                // rects, from (10,20) to (110,70) and from (5,5) to (50,50).
                rects.Add(new Rect(new Point(double.Parse(pos[0]), double.Parse(pos[1])), new Point(double.Parse(pos[2]), double.Parse(pos[3]))));
            }
            return rects;
        }

        /// <summary>
        /// csv形式のグループ情報よりグループ情報を取得
        /// ※block番目-block番目-block番目,block番目-block番目-block番目,...
        /// </summary>
        /// <param name="bgrpcsv">グループ情報(csv)</param>
        /// <returns>グループ情報</returns>
        private static IList<IList<int>> GetAnswerGroups(string bgrpcsv)
        {
            if (string.IsNullOrEmpty(bgrpcsv)) { return null; }

            List<IList<int>> grps = new List<IList<int>>();
            foreach (var grpstr in bgrpcsv.Split(','))
            {
                var pos = grpstr.Split('-');
                // Each comma-separated group becomes one list of block numbers, so "1-2-3,4-5"
                // gives [[1,2,3],[4,5]]. An empty or non-numeric item makes int.Parse throw.
                grps.Add((from blk in pos select int.Parse(blk)).ToList());
            }
            return grps;
        }
    }
}
