/*
 * Loads one survey for one trading point and today's date, then lets a caller walk its questions
 * and record answers in the local SQL Server CE database. GetIfValid is the entry point: it checks
 * the survey's date window and point restrictions and reads today's SurveyActions row, if there is
 * one, for state, action id and export status. GetQuestions must be called next, because every
 * navigation method relies on the loaded question list and the current index. SaveCurrentAnswer
 * writes to SurveyAnswers under one SurveyActions row, created the first time an answer is saved.
 * It keeps the unsaved-question count in step, and that count decides whether the action is stored
 * as in process or completed.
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
    /// Класс опроса в торговой точке
    /// </summary>
    internal sealed class Survey
    {
        /// <summary>
        /// Stored as an integer in SurveyActions.State; None is the value held in memory while no
        /// action row exists for today.
        /// </summary>
        private enum SurveyState
        {
            None = 0,
            InProcess = 1,
            Completed = 2
        }

        private int _id;
        private int _idAddress;
        private string _name;
        private ExportStatus _exportStatus;
        private SurveyState _state;
        /// <summary>
        /// Id of today's SurveyActions row for this survey and point; 0 means no row has been
        /// created yet, and the first saved answer creates one.
        /// </summary>
        private int _idAction;
        private Periodicity _period;
        private string _periodSpec;
        private List<SurveyQuestion> _questions;
        /// <summary>
        /// Number of loaded questions with no stored answer under the current action; Completed
        /// follows from this reaching 0.
        /// </summary>
        private int _unsavedQuestionsCount;
        /// <summary>
        /// Position in _questions of the question being shown; -1 means no question is current,
        /// either because nothing is loaded or because the list is empty.
        /// </summary>
        private int _currentQuestionIndex = -1;

        public int UnsavedQuestionsCount
        {
            get { return _unsavedQuestionsCount; }
        }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Reflects the state read from or last written to SurveyActions, not a fresh count of
        /// answers.
        /// </summary>
        public bool Completed
        {
            get { return _state == SurveyState.Completed; }
        }

        internal int QuestionCount
        {
            get { return _questions.Count; }
        }

        #region Methods
        /// <summary>
        /// Returns null for non-positive ids, for a survey outside its date range, or for a survey
        /// not offered at this point. Otherwise it returns a survey whose questions still have to
        /// be loaded with GetQuestions.
        /// </summary>
        internal static Survey GetIfValid(Int32 IdSurvey, Int32 IdAddress)
        {
            if (IdSurvey <= 0 || IdAddress <= 0)
            {
                return null;
            }
            Survey survey = new Survey();
            if (survey.Get(IdSurvey, IdAddress))
            {
                return survey;
            }
            return null;
        }

        /// <summary>
        /// Decides from SurveyPoints whether the survey applies to the address, in three ordered
        /// checks that share one command and its two parameters.
        /// </summary>
        private bool ValidInThisPoint(Int32 idSurvey, Int32 idAddress)
        {
            using (SqlCeCommand command = new SqlCeCommand())
            {
                command.Parameters.AddWithValue("@idSurvey", idSurvey);
                command.Parameters.AddWithValue("@idAddress", idAddress);
                // A row whose Exclude column equals the address rules the survey out here,
                // whatever the other rows say.
                command.CommandText = "SELECT Count(*) FROM SurveyPoints p WHERE p.IdSurvey = @idSurvey AND p.Exclude = @idAddress";
                object value = Database.ReadSingleValue(command);
                if (value != null && Convert.ToInt32(value) > 0)
                {
                    return false;
                }
                // With no positive IdAddress rows, the survey is not limited to a list of points,
                // so every address that was not excluded qualifies.
                command.CommandText = "SELECT Count(*) FROM SurveyPoints p WHERE p.IdSurvey = @idSurvey AND p.IdAddress > 0";
                value = Database.ReadSingleValue(command);
                bool hasPoints = value != null && Convert.ToInt32(value) > 0;
                if (!hasPoints)
                {
                    return true;
                }
                // Once a point list exists, the address must appear in it.
                command.CommandText = "SELECT Count(*) FROM SurveyPoints p WHERE p.IdSurvey = @idSurvey AND p.IdAddress = @idAddress";
                value = Database.ReadSingleValue(command);
                return value != null && Convert.ToInt32(value) > 0;
            }
        }

        /// <summary>
        /// Resets _id first so that a failed call leaves the object unusable by GetQuestions and
        /// the navigation methods, and sets _id and _idAddress only after every check has passed.
        /// </summary>
        private bool Get(Int32 idSurvey, Int32 idAddress)
        {
            _id = 0;
            if (idAddress == 0)
            {
                return false;
            }
            ArrayList al;
            using (SqlCeCommand command = new SqlCeCommand())
            {
                // A null DateBegin or DateEnd leaves that side of the window open; the comparison
                // uses today's date without a time part.
                command.CommandText = "SELECT s.Name FROM Survey s WHERE s.Id = @idSurvey AND (s.DateBegin <= @CurrentDate or s.DateBegin IS NULL) AND (s.DateEnd >= @CurrentDate or s.DateEnd IS NULL)";
                command.Parameters.AddWithValue("@idSurvey", idSurvey);
                command.Parameters.AddWithValue("@CurrentDate", DateTime.Today);
                al = Database.ReadValues(command, 1);
            }
            if (al.Count == 0)
            {
                return false;
            }
            // This check runs only after the survey itself is found to be active today.
            if (!ValidInThisPoint(idSurvey, idAddress))
            {
                return false;
            }
            object[] values = (object[])al[0];
            if (values[0] != DBNull.Value)
            {
                _name = Convert.ToString(values[0]).Trim();
            }
            using (SqlCeCommand command = new SqlCeCommand())
            {
                // Looks for an action already started today at this address. With no row, _state,
                // _idAction and _exportStatus keep their default of 0.
                StringBuilder sb = new StringBuilder(@"SELECT State, Id, Status FROM SurveyActions");
                sb.Append(@" WHERE IdSurvey = @idSurvey");
                sb.Append(@" AND IdAddress = @idAddress");
                sb.Append(@" AND DateAction = @currentDate");
                command.CommandText = sb.ToString();
                command.Parameters.AddWithValue("@idSurvey", idSurvey);
                command.Parameters.AddWithValue("@idAddress", idAddress);
                command.Parameters.AddWithValue("@currentDate", DateTime.Today);
                al = Database.ReadValues(command, 1);
            }
            if (al.Count > 0)
            {
                values = (object[])al[0];
                if (values[0] != DBNull.Value)
                {
                    _state = (SurveyState)Convert.ToInt32(values[0]);
                }
                if (values[1] != DBNull.Value)
                {
                    _idAction = Convert.ToInt32(values[1]);
                }
                if (values[2] != DBNull.Value)
                {
                    _exportStatus = (ExportStatus)Convert.ToInt32(values[2]);
                }
            }
            // These two fields together mark the object as loaded for GetQuestions and the
            // navigation checks.
            _id = idSurvey;
            _idAddress = idAddress;
            return true;
        }

        /// <summary>
        /// Builds the question list in ascending Id order and recounts unsaved questions. It does
        /// nothing unless Get has succeeded, so a failed survey keeps _questions as null and later
        /// calls throw.
        /// </summary>
        internal void GetQuestions()
        {
            if (_id == 0 || _idAddress == 0)
            {
                return;
            }
            _questions = new List<SurveyQuestion>();
            ArrayList al;
            using (SqlCeCommand command = new SqlCeCommand())
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(@"SELECT s.Id, s.IdParent, s.QuestionText, s.AnswerType, s.Nomer, sa.IdAction, sa.Answer");
                sb.Append(@" FROM SurveyQuestions s");
                // The outer join keeps every question and attaches only answers stored under the
                // current action, so a non-null sa.IdAction marks the question as already
                // answered.
                sb.Append(@" LEFT OUTER JOIN SurveyAnswers sa ON sa.IdQuestion = s.Id AND sa.IdAction = @idAction");
                // Rows with AnswerType 0 or below are left out, so they never count as questions
                // or as unsaved.
                sb.Append(@" WHERE s.AnswerType > 0");
                sb.Append(@" AND s.IdSurvey = @idSurvey");
                sb.Append(@" ORDER BY s.Id");
                command.CommandText = sb.ToString();
                command.Parameters.AddWithValue("@idAction", _idAction);
                command.Parameters.AddWithValue("@idSurvey", _id);
                al = Database.ReadValues(command, 0);
            }
            SurveyQuestion question = null;
            _unsavedQuestionsCount = 0;
            foreach (object[] values in al)
            {
                question = new SurveyQuestion();
                if (values[0] != DBNull.Value)
                {
                    question.Id = Convert.ToInt32(values[0]);
                }
                if (values[1] != DBNull.Value)
                {
                    question.IdParent = Convert.ToInt32(values[1]);
                }
                if (values[2] != DBNull.Value)
                {
                    question.QuestionText = Convert.ToString(values[2]);
                }
                if (values[3] != DBNull.Value)
                {
                    question.AnswerType = (AnswerType)Convert.ToInt32(values[3]);
                }
                if (values[4] != DBNull.Value)
                {
                    question.Nomer = Convert.ToString(values[4]);
                }
                // For example, 5 questions with answers stored for 3 of them give
                // _unsavedQuestionsCount = 2.
                if (values[5] != DBNull.Value)
                {
                    question.Saved = true;
                }
                else
                {
                    question.Saved = false;
                    _unsavedQuestionsCount++;
                }
                if (values[6] != DBNull.Value)
                {
                    question.Answer = Convert.ToString(values[6]);
                }
                // Child questions get their chain of parent texts, which is one extra query per
                // level.
                if (question.IdParent > 0)
                {
                    question.GetFullQuestionText(_id);
                }
                if (question.AnswerType == AnswerType.SelectionListAnsw || question.AnswerType == AnswerType.MultiSelectionListAnsw)
                {
                    question.GetSelectionList(_id);
                }
                _questions.Add(question);
            }
            // Starts on the first question, or on -1 when the survey has no questions, so
            // CurrentQuestion then returns null.
            _currentQuestionIndex = _questions.Count > 0 ? 0 : -1;
        }

        /// <summary>
        /// Throws when questions were never loaded; returns null only when the loaded list is
        /// empty.
        /// </summary>
        internal SurveyQuestion CurrentQuestion()
        {
            if (_id == 0 || _questions == null)
            {
                throw new InvalidOperationException("Вопросы не загружены");
            }
            if (_currentQuestionIndex == -1)
            {
                return null;
            }
            return _questions[_currentQuestionIndex];
        }

        /// <summary>
        /// Moves the current index as well as returning the question; an empty list leaves the
        /// index unchanged.
        /// </summary>
        internal SurveyQuestion FirstQuestion()
        {
            if (_id == 0 || _questions == null)
            {
                throw new InvalidOperationException("Вопросы не загружены");
            }
            if (_questions.Count > 0)
            {
                _currentQuestionIndex = 0;
                return _questions[_currentQuestionIndex];
            }
            return null;
        }

        internal SurveyQuestion LastQuestion()
        {
            if (_id == 0 || _questions == null)
            {
                throw new InvalidOperationException("Вопросы не загружены");
            }
            if (_questions.Count > 0)
            {
                _currentQuestionIndex = _questions.Count - 1;
                return _questions[_currentQuestionIndex];
            }
            return null;
        }

        /// <summary>
        /// Returns null without moving when already on the first question, or when the index is -1.
        /// </summary>
        public SurveyQuestion PrevQuestion()
        {
            if (_id == 0 || _questions == null)
            {
                throw new InvalidOperationException("Вопросы не загружены");
            }
            if (_currentQuestionIndex > 0)
            {
                _currentQuestionIndex--;
                return _questions[_currentQuestionIndex];
            }
            return null;
        }

        /// <summary>
        /// Returns null without moving when already on the last question; with an empty list, -1
        /// &lt; -1 is false, so null is returned.
        /// </summary>
        public SurveyQuestion NextQuestion()
        {
            if (_id == 0 || _questions == null)
            {
                throw new InvalidOperationException("Вопросы не загружены");
            }
            if (_currentQuestionIndex < _questions.Count - 1)
            {
                _currentQuestionIndex++;
                return _questions[_currentQuestionIndex];
            }
            return null;
        }

        /// <summary>
        /// Gives false when the index is -1, that is, when the list is empty.
        /// </summary>
        internal bool IsFirstQuestion()
        {
            if (_questions == null)
            {
                throw new InvalidOperationException("Вопросы не загружены");
            }
            return _currentQuestionIndex == 0;
        }

        internal bool IsLastQuestion()
        {
            if (_questions == null)
            {
                throw new InvalidOperationException("Вопросы не загружены");
            }
            // The other navigation methods never leave the index at Count, so this guards against
            // an index outside the list.
            if (_currentQuestionIndex == _questions.Count)
            {
                throw new InvalidOperationException("Индекс вопроса вне списка");
            }
            if (_questions.Count == 0)
            {
                return false;
            }
            return _currentQuestionIndex + 1 == _questions.Count;
        }

        /// <summary>
        /// Stores the answer for the current question as an insert, update or delete, then adjusts
        /// the unsaved count and the stored state. An empty string means "no answer".
        /// </summary>
        internal void SaveCurrentAnswer(string _answ)
        {
            if (_currentQuestionIndex == -1 || _questions.Count == 0)
            {
                throw new InvalidOperationException("Невозможно сохранить ответ - список вопросов пуст");
            }
            SurveyQuestion question = _questions[_currentQuestionIndex];
            // Saving the same answer again does no database work.
            if (question.Saved && question.Answer == _answ)
            {
                return;
            }
            // Clearing a question that was never answered has nothing to delete.
            if (_answ == string.Empty && !question.Saved)
            {
                return;
            }
            // The action row has to exist first, because its identity becomes the IdAction of the
            // answer row.
            if (_idAction == 0)
            {
                CreateSurveyAction();
            }
            using (SqlCeCommand command = new SqlCeCommand())
            {
                bool saved = false;
                // Not yet saved leads to INSERT, saved and now empty leads to DELETE, and saved
                // with a new text leads to UPDATE; saved records the question's status after the
                // write.
                if (!question.Saved)
                {
                    saved = true;
                    command.CommandText = "INSERT INTO SurveyAnswers (IdAction, IdQuestion, Answer) VALUES (@idAction, @idQuestion, @answer)";
                }
                else if (_answ == string.Empty)
                {
                    saved = false;
                    command.CommandText = "DELETE FROM SurveyAnswers WHERE IdAction = @idAction AND IdQuestion = @idQuestion";
                }
                else
                {
                    saved = true;
                    command.CommandText = "UPDATE SurveyAnswers SET Answer = @answer WHERE IdAction = @idAction AND IdQuestion = @idQuestion";
                }
                command.Parameters.AddWithValue("@idAction", _idAction);
                command.Parameters.AddWithValue("@idQuestion", question.Id.ToString());
                command.Parameters.AddWithValue("@answer", _answ);
                Database.InsertUpdateDelete(command);
                // Uses the status before the write: an insert lowers the count by one, a delete
                // raises it by one, and an update leaves it as it is.
                if (!question.Saved)
                {
                    _unsavedQuestionsCount--;
                }
                else if (!saved)
                {
                    _unsavedQuestionsCount++;
                }
                question.Saved = saved;
                question.Answer = _answ;
                // For example, with 1 unsaved question left, inserting its answer brings the count
                // to 0, and ChangeState then marks the action Completed.
                ChangeState();
            }
        }

        /// <summary>
        /// Inserts today's SurveyActions row with State InProcess and reads back its identity into
        /// _idAction. _state in memory stays as it was.
        /// </summary>
        private void CreateSurveyAction()
        {
            using (SqlCeCommand command = new SqlCeCommand())
            {
                StringBuilder sb = new StringBuilder(@"INSERT INTO SurveyActions");
                sb.Append(@" (IdSurvey, IdAddress, DateAction, State)");
                sb.Append(@" VALUES (@idSurvey, @idAddress, @currentDate, ");
                sb.Append((int)SurveyState.InProcess);
                sb.Append(@")");
                command.CommandText = sb.ToString();
                command.Parameters.AddWithValue("@idSurvey", _id);
                command.Parameters.AddWithValue("@idAddress", _idAddress);
                command.Parameters.AddWithValue("@currentDate", DateTime.Today);
                Database.InsertUpdateDelete(command);
                // @@IDENTITY returns the last identity generated on the connection, so it has to
                // run right after the insert.
                command.CommandText = "SELECT @@IDENTITY";
                _idAction = Convert.ToInt32(Database.ReadSingleValue(command));
            }
        }

        /// <summary>
        /// Writes a new state only when the count crosses the completion boundary; every other case
        /// returns without touching the database.
        /// </summary>
        private void ChangeState()
        {
            if (_idAction == 0)
            {
                throw new InvalidOperationException();
            }
            SurveyState newState = SurveyState.InProcess;
            // A count of 0 on an action not yet completed completes it, and a count above 0 on a
            // completed action reopens it to InProcess.
            if (_unsavedQuestionsCount == 0 && _state != SurveyState.Completed)
            {
                newState = SurveyState.Completed;
            }
            else if (_unsavedQuestionsCount > 0 && _state == SurveyState.Completed)
            {
                newState = SurveyState.InProcess;
            }
            else
            {
                return;
            }
            using (SqlCeCommand command = new SqlCeCommand())
            {
                command.CommandText = "UPDATE SurveyActions SET State = @state WHERE Id = @idAction";
                command.Parameters.AddWithValue("@state", (int)newState);
                command.Parameters.AddWithValue("@idAction", _idAction);
                Database.InsertUpdateDelete(command);
                _state = newState;
            }
        }

        /// <summary>
        /// Jumps back to the first unanswered question before the current one, or to the first
        /// question if all earlier ones are answered. For example, with Saved flags [true, false,
        /// true, true] and the index at 3, it lands on 1.
        /// </summary>
        public SurveyQuestion PrevQuestionAdv()
        {
            if (_id == 0 || _questions == null)
            {
                throw new InvalidOperationException("Вопросы не загружены");
            }
            if (_currentQuestionIndex == -1 || _questions.Count == 0)
            {
                return null;
            }
            int index = 0;
            for (int i = 0; i < _currentQuestionIndex; i++)
            {
                if (!_questions[i].Saved)
                {
                    index = i;
                    break;
                }
            }
            _currentQuestionIndex = index;
            return _questions[_currentQuestionIndex];
        }

        /// <summary>
        /// Jumps to the first unanswered question at or after the current one, so an unanswered
        /// current question stays current. If none is unanswered it goes to the last question:
        /// flags [false, true, true] with the index at 1 give 2.
        /// </summary>
        public SurveyQuestion NextQuestionAdv()
        {
            if (_id == 0 || _questions == null)
            {
                throw new InvalidOperationException("Вопросы не загружены");
            }
            if (_currentQuestionIndex == -1 || _questions.Count == 0)
            {
                return null;
            }
            int index = _questions.Count - 1;
            for (int i = _currentQuestionIndex; i < _questions.Count; i++)
            {
                if (!_questions[i].Saved)
                {
                    index = i;
                    break;
                }
            }
            _currentQuestionIndex = index;
            return _questions[_currentQuestionIndex];
        }
        #endregion
    }
}
