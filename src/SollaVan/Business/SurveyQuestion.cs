/*
 * Holds one survey question's data, as filled in by Survey.GetQuestions, and loads two optional
 * extras from the same database. GetFullQuestionText follows the IdParent chain in SurveyQuestions
 * and collects one text line per ancestor. GetSelectionList reads the answer choices for list-type
 * questions. Both need Id or IdParent to be set before they are called, and both take the survey
 * id from the caller.
 */
using System;
using System.Data.SqlServerCe;
using System.Text;
using System.Collections.Generic;
using System.Collections;
using SollaVan.Data;

namespace SollaVan.Business
{
    
    /// <summary>
    /// Класс вопроса в опросе
    /// </summary>
    class SurveyQuestion
    {
        private int _id;
        private string _questionText;

        public string Nomer
        {
            get { return _nomer; }
            set { _nomer = value; }
        }
        
        private string _nomer = string.Empty;
        private AnswerType _answerType;
        private int _idParent;
        private bool _saved;
        private string _answer = string.Empty;
        /// <summary>
        /// Stays null unless GetFullQuestionText finds at least one parent row; the nearest parent
        /// is added first.
        /// </summary>
        private List<string> _questionLines;
        /// <summary>
        /// Stays null for questions whose list was never loaded.
        /// </summary>
        private List<AnswerItemsType> _answerItems;

        public List<string> QuestionLines
        {
            get { return _questionLines; }
        }

        internal AnswerType AnswerType
        {
            get { return _answerType; }
            set { _answerType = value; }
        }

        public Int32 IdParent
        {
            get { return _idParent; }
            set { _idParent = value; }
        }

        public Int32 Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string QuestionText
        {
            get { return _questionText; }
            set { _questionText = value; }
        }
        public bool Saved
        {
            get { return _saved; }
            set { _saved = value; }
        }
        public string Answer
        {
            get { return _answer; }
            set { _answer = value; }
        }

        public List<AnswerItemsType> AnswerItems
        {
            get { return _answerItems; }
        }

        #region Methods
        internal void GetFullQuestionText(Int32 idSurvey)
        {
            using (SqlCeCommand command = new SqlCeCommand())
            {
                command.CommandText = "SELECT s.Nomer, s.Questiontext, s.Idparent FROM SurveyQuestions s WHERE s.IdSurvey = @idSurvey AND s.Id = @idParent";
                command.Parameters.AddWithValue("@idSurvey", idSurvey);
                Int32 nextIdParent = _idParent;
                command.Parameters.AddWithValue("@idParent", nextIdParent);
                ArrayList al;
                for (int i = 0; i < 10; i++)
                {
                    command.Parameters["@idParent"].Value = nextIdParent;
                    al = Database.ReadValues(command, 1);
                    if (al.Count > 0)
                    {
                        if (_questionLines == null)
                        {
                            _questionLines = new List<string>(3);
                        }
                        object[] values = (object[])al[0];
                        string s = string.Empty;
                        if (values[0] != DBNull.Value)
                        {
                            s = Convert.ToString(values[0]).Trim();
                        }
                        if (values[1] != DBNull.Value)
                        {
                            s = s + @" " + Convert.ToString(values[1]).Trim();
                        }
                        _questionLines.Add(s);
                        // A null or 0 parent id ends the chain at a top-level question.
                        if (values[2] == DBNull.Value)
                        {
                            break;
                        }
                        nextIdParent = Convert.ToInt32(values[2]);
                        if (nextIdParent == 0)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces any earlier list, with items sorted by IdItem; trimmed text is kept, and a
        /// question with no items gets an empty list.
        /// </summary>
        internal void GetSelectionList(Int32 idSurvey)
        {
            _answerItems = new List<AnswerItemsType>();
            ArrayList al;
            using (SqlCeCommand command = new SqlCeCommand())
            {
                StringBuilder sb = new StringBuilder(@"SELECT q.IdItem, q.ItemText");
                sb.Append(@" FROM SurveyAnswerItems q WHERE q.IdSurvey = @idSurvey");
                sb.Append(@" AND q.IdQuestion = @idQuestion");
                sb.Append(@" ORDER BY q.IdItem");
                command.CommandText = sb.ToString();
                command.Parameters.AddWithValue("@idSurvey", idSurvey);
                command.Parameters.AddWithValue("@idQuestion", _id);
                al = Database.ReadValues(command, 0);
            }
            AnswerItemsType item = new AnswerItemsType();
            foreach (object[] values in al)
            {
                if (values[0] != DBNull.Value)
                {
                    item.IdItem = Convert.ToInt32(values[0]);
                }
                if (values[1] != DBNull.Value)
                {
                    item.ItemText = Convert.ToString(values[1]).Trim();
                }
                _answerItems.Add(item);
            }
        }
        #endregion
    }
}
