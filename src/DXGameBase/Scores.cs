/*
 * Keeps a ten-entry high-score table in three parallel arrays of rank, score and name. The
 * constructor loads a text file of "rank score name..." lines and skips lines starting with '#'. A
 * lower score ranks better: GetHighScore finds the slot a new score belongs in, and SetScore
 * pushes the entries below it down and inserts it. Save writes all ten entries back in the same
 * format. A score of 0 marks an empty slot.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DXGameBase
{
    public class Scores
    {
        /// <summary>
        /// Index i of each array describes the same entry; index 0 is the best.
        /// </summary>
        public string[] m_names;
        public int[] m_ranks;
        public int[] m_scores;
        public string m_fileName;

        public Scores(string _path, string _fileName)
        {
            m_names = new string[10];
            m_scores = new int[10];
            m_ranks = new int[10];
            m_fileName = _fileName;
            for (int i = 0; i < 10; i++)
            {
                m_names[i] = "";
                m_scores[i] = 0;
                // Empty slots start with a rank equal to their index.
                m_ranks[i] = i;
            }
            if (File.Exists(_path + _fileName))
            {
                try
                {
                    // Parse errors, or more than ten data lines, throw, and the catch keeps the
                    // entries read so far.
                    string[] s = File.ReadAllLines(_path + _fileName);
                    int index = 0;
                    foreach (string ss in s)
                    {
                        string s1 = ss.Trim();
                        // ignore empty lines
                        string[] s2 = s1.Split();
                        // Split() breaks on any whitespace; blank lines and '#' comments are
                        // skipped.
                        if (s1.Length >= 1 && s1.Substring(0, 1) != "#")
                        {
                            int rank = int.Parse(s2[0]);
                            int score = int.Parse(s2[1]);
                            string name = "";
                            for (int i = 2; i < s2.Length; i++)
                            {
                                // Example: "1 250 Ann Lee" gives rank 1, score 250 and name "Ann
                                // Lee " with a trailing space, which is why names are trimmed
                                // before comparing.
                                name += s2[i];
                                name += " ";
                            }
                            m_ranks[index] = rank;
                            m_scores[index] = score;
                            m_names[index] = name;
                            index++;
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.TreatException(e, "Scores::Scores");
                }
            }
        }

        public void Clear()
        {
            for (int i = 0; i < 10; i++)
            {
                m_names[i] = "";
                m_scores[i] = 0;
                m_ranks[i] = i;
            }
        }

        public void Save(string _path, string _fileName)
        {
            List<string> s = new List<string>();
            for( int i = 0; i< m_names.Length; i++)
            {
                // An empty slot is written as "3 0 " and reloads with an empty name, because the
                // line is trimmed first.
                string ss = m_ranks[i] + " " + m_scores[i] + " " + m_names[i];
                s.Add(ss);
            }
            // A null file name skips writing.
            if( _fileName != null )
            {
                File.WriteAllLines(_path + _fileName, s.ToArray());
            }
        }

        public int GetHighScore(int _score)
        {
            // Example: scores [100, 150, 0, ...] with a new score of 120 return 1, since 150 >
            // 120. An equal score goes after the existing one. The result is -1 only when all ten
            // slots are filled with scores no higher than the new one.
            for (int i = 0; i < m_scores.Length; i++)
            {
                if (m_scores[i] == 0)
                {
                    return i;
                }
                if (m_scores[i] > _score)
                {
                    return i;
                }
            }
            return -1;
        }

        public void SetScore(int _rank, int _score, string _userName)
        {
            // Copies from the bottom upward so no entry is overwritten before it moves; the tenth
            // entry falls off. _rank must lie in 0..9.
            for (int i = m_scores.Length - 2; i >= _rank; i--)
            {
                m_scores[i + 1] = m_scores[i];
                // Each moved entry's rank grows by one, keeping rank in step with position.
                m_ranks[i + 1] = m_ranks[i] + 1;
                m_names[i + 1] = m_names[i];
            }
            m_ranks[_rank] = _rank;
            m_scores[_rank] = _score;
            m_names[_rank] = _userName;
        }

        public bool IsCompletedByUser(string _userName)
        {
            for (int i = 0; i < m_names.Length; i++)
            {
                // Trimming removes the trailing space left by loading.
                string s = m_names[i].Trim();
                if (_userName == s)
                {
                    return true;
                }
            }
            return false;
        }

        public bool UserHasBestScore(string _userName)
        {
            // Only slot 0 is checked, since it holds the lowest and best score.
            if (_userName == m_names[0].Trim())
            {
                return true;
            }
            return false;
        }
    }
}
