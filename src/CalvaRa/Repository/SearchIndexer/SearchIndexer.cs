/*
 * Keeps a Lucene full-text index of stored file copies, where each document records a file id, the
 * version at which that copy starts, the versions that end it, and the copy's words read from
 * disk. Adding a version's copy writes a new document. Updating first finds the id's document that
 * covers the previous version, rewrites it with the new version added as a stop, and then adds the
 * new copy. One IndexWriter is opened lazily and shared by these writes until FlushWritter commits
 * and releases it. Search reads only committed data, so pending writes stay invisible to it until
 * FlushWritter runs.
 */
using System;
using System.Collections.Generic;
using CalvaRa.Types;
using System.Security;
using System.IO;
using CalvaRa.Utilities;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;
using ZetaLongPaths;

namespace CalvaRa
{
    public class SearchIndexer
    {
        // One document per stored copy of a file: its id, the version it starts at, the
        // versions that end it (left out themselves) and the stored copy's words.
        private FSDirectory m_Directory;
        /// <summary>
        /// Used both by the writer config and by query building, so indexed text and search text
        /// are split into words the same way.
        /// </summary>
        private StandardAnalyzer m_Analyzer;
        /// <summary>
        /// Null between versions; OpenWriter creates it and FlushWritter clears it.
        /// </summary>
        private IndexWriter m_Writer;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void InitialMonitorGroupAdd(FolderUnit fu,String version,bool done)
        {
            // The new copy starts at this version with no stops.
            OpenWriter().AddDocument(MakeDocument(Convert.ToString(fu.id), version, new List<String>(), fu.internalLocation));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UpdateIndex(FolderUnit fu, String version,bool done)
        {
            EndDocument(fu, version, done);
            InitialMonitorGroupAdd(fu, version, done);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void EndDocument(FolderUnit fu, String version,bool done)
        {
            // the document that stands for the file in the version this one is made from
            String previous = Namer.PreviousVersion(version);
            // Opening the reader from the writer with deletes applied lets this search see
            // documents added or updated earlier in the same version, before any commit.
            using (DirectoryReader reader = DirectoryReader.Open(OpenWriter(), true))
            {
                IndexSearcher searcher = new IndexSearcher(reader);
                // Search needs a positive hit count, so Max(1, MaxDoc) asks for every match and
                // still works on an empty index.
                foreach (ScoreDoc hit in searcher.Search(new TermQuery(new Term("id", Convert.ToString(fu.id))), Math.Max(1, reader.MaxDoc)).ScoreDocs)
                {
                    Document doc = searcher.Doc(hit.Doc);
                    // Only a document whose range, rebuilt from its stored fields, covers the
                    // previous version gets ended.
                    if (VersionData(doc).Contains(previous))
                    {
                        List<String> stops = new List<String>(doc.GetValues("stop"));
                        stops.Add(version);
                        // Replaces by the indexed key rather than by id, so other copies of the
                        // same file are left untouched; content is not stored, so MakeDocument
                        // reads it again from the stored location.
                        m_Writer.UpdateDocument(new Term("key", doc.Get("key")), MakeDocument(doc.Get("id"), doc.Get("start"), stops, doc.Get("location")));
                    }
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void FlushWritter()
        {
            if (m_Writer != null)
            {
                // Commit comes before Dispose so this version's writes reach disk and become
                // visible to Search.
                m_Writer.Commit();
                m_Writer.Dispose();
                m_Writer = null;
            }
        }

        // The writer is kept only while a version is written, so the index is not locked between versions.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private IndexWriter OpenWriter()
        {
            if (m_Writer == null)
            {
                // The new writer holds the index's write lock until FlushWritter disposes it.
                m_Writer = new IndexWriter(m_Directory, new IndexWriterConfig(LuceneVersion.LUCENE_48, m_Analyzer));
            }
            return m_Writer;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static Document MakeDocument(String id, String start, List<String> stops, String location)
        {
            Document doc = new Document();
            doc.Add(new StringField("id", id, Field.Store.YES));
            doc.Add(new StringField("start", start, Field.Store.YES));
            // Joins id and start to give one key per stored copy: id 42 starting at v3 gives "42
            // v3". EndDocument replaces documents by this key.
            doc.Add(new StringField("key", id + " " + start, Field.Store.YES));
            foreach (String stop in stops)
            {
                doc.Add(new StoredField("stop", stop));
            }
            doc.Add(new StoredField("location", location));
            if (ZlpIOHelper.FileExists(location))
            {
                // The words are indexed from the file but not stored. A missing file leaves the
                // document with no content field, so Search cannot match it.
                doc.Add(new TextField("content", new StreamReader(location)));
            }
            return doc;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static UserVersion.UserVersionData VersionData(Document doc)
        {
            UserVersion.UserVersionData data = new UserVersion.UserVersionData(doc.Get("id"), doc.Get("start"));
            foreach (String stop in doc.GetValues("stop"))
            {
                // Stops are kept as dictionary keys, so a repeated stop value counts once.
                data.Stops[stop] = true;
            }
            return data;
        }

        public class SearchResultData
        {
            public UserVersion.UserVersionData VersData;
            public Int64 id;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public SearchResultData(UserVersion.UserVersionData VersData, Int64 id)
            {
                this.VersData = VersData;
                this.id = id;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<SearchResultData> Search(String search)
        {
            List<SearchResultData> results = new List<SearchResultData>();
            // MUST makes every analyzed word required; the builder returns null when the search
            // text yields no words.
            Query query = new QueryBuilder(m_Analyzer).CreateBooleanQuery("content", search, Occur.MUST);
            if (query == null || !DirectoryReader.IndexExists(m_Directory))
            {
                return results;
            }
            // A reader opened on the directory sees only the last commit, not the writer's pending
            // changes.
            using (DirectoryReader reader = DirectoryReader.Open(m_Directory))
            {
                IndexSearcher searcher = new IndexSearcher(reader);
                foreach (ScoreDoc hit in searcher.Search(query, Math.Max(1, reader.MaxDoc)).ScoreDocs)
                {
                    Document doc = searcher.Doc(hit.Doc);
                    results.Add(new SearchResultData(VersionData(doc), getIDFromStr(doc.Get("id"))));
                }
            }
            return results;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Int64 getIDFromStr(String idst)
        {
            // Throws FormatException when the stored id is not a whole number.
            return Convert.ToInt64(idst);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public SearchIndexer(String locationOfIndex)
        {
            m_Directory = FSDirectory.Open(locationOfIndex);
            m_Analyzer = new StandardAnalyzer(LuceneVersion.LUCENE_48);
        }
    }
}
