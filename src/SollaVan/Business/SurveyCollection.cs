/*
 * Collects the surveys that are active today and valid for one shop address, and answers whether
 * any of them still has unfinished answers. Get runs the date-window query, asks Survey.GetIfValid
 * about each returned Id and keeps the non-null results in _items, which every other method then
 * reads. GetIfHaveIncompleted is the entry point that returns a collection only when at least one
 * kept survey is not Completed. Survey order follows the query's ORDER BY s.Id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using SollaVan.Data;

namespace SollaVan.Business
{
    internal sealed class SurveyCollection
    {
        private List<Survey> _items = new List<Survey>();

        /// <summary>
        /// Опросы, действующие сегодня в этой точке
        /// </summary>
        internal List<Survey> Items
        {
            get { return _items; }
        }

        private int _idAddress;

        internal SurveyCollection()
        { }

        /// <summary>
        /// A negative code is clamped to 0, and only a positive code loads surveys. The result of
        /// Get is ignored here, so the instance may end up with an empty Items list.
        /// </summary>
        internal SurveyCollection(int IdAddress)
        {
            if (IdAddress < 0)
                IdAddress = 0;
            _idAddress = IdAddress;
            if(_idAddress>0)
                this.Get(IdAddress);
        }

        /// <summary>
        /// Получает коллекцию только если есть хотя бы один опрос (анкета), который не заполнен (не обязательно до конца)
        /// </summary>
        /// <param name="IdAddress">Код магазина</param>
        /// <returns></returns>
        internal static SurveyCollection GetIfHaveIncompleted(int IdAddress)
        {
            // Non-positive codes return null before any database query is made.
            if (IdAddress <= 0)
                return null;
            SurveyCollection col = new SurveyCollection();
            // Get returns false when no survey is active today or none passes GetIfValid, and that
            // case also yields null.
            if (!col.Get(IdAddress))
                return null;
            if (col.HaveIncompletedSurveys())
                return col;
            else
                return null;
        }

        private bool Get(int idAddress)
        {
            ArrayList al;
            Survey sur;

            using (SqlCeCommand command = new SqlCeCommand())
            {
                // A NULL bound means open-ended: with today the 5th, a survey running from the 1st
                // to the 10th, or from the 1st with no DateEnd, is selected.
                command.CommandText = "SELECT s.Id FROM Survey s WHERE (s.DateBegin <= @CurrentDate or s.DateBegin IS NULL) AND (s.DateEnd >= @CurrentDate or s.DateEnd IS NULL) ORDER BY s.Id";
                command.Parameters.AddWithValue("@CurrentDate", DateTime.Today);
                al = Database.ReadValues(command, 0);
            }
            if (al.Count == 0)
                return false;
            int id=0;
            // Each row arrives as an object array whose element 0 is the Id, and a NULL Id aborts
            // the whole load with a DataException.
            foreach (object[] o in al)
            {
                if (o[0] != DBNull.Value)
                    id = Convert.ToInt32(o[0]);
                else
                    throw new DataException("Id не может быть пустым");

                // Surveys for which GetIfValid returns null for this address are skipped, so Items
                // can be shorter than the query result.
                sur = Survey.GetIfValid(id, idAddress);
                if (sur != null)
                    Items.Add(sur);
            }

            if (Items.Count > 0)
                return true;

            return false;
        }

        public bool Completed()
        {
            return (!this.HaveIncompletedSurveys());
        }

        /// <summary>
        /// Stops at the first survey that is not Completed. For an empty list the result is false,
        /// so Completed() returns true.
        /// </summary>
        private bool HaveIncompletedSurveys()
        {
            bool have = false;
            foreach (Survey s in _items)
            {
                if (!s.Completed)
                {
                    have = true;
                    break;
                }
            }
            return have;
        }

        public Survey GetFirstIncompletedSurvey()
        {
            // Items are in ascending Id order, so this returns the unfinished survey with the
            // lowest Id.
            foreach (Survey s in _items)
            {
                if (!s.Completed)
                {
                    return s;
                }
            }
            return null;
        }

        #region Questions
        // Касается только анкет, так как vote один раз пишется в БД, а данные по вопросу анкеты пишутся в БД после каждого ответа,
        // а значит, количество несохраненных ответов можно определить в рамках уже созданной структуры данных.

        internal int UnsavedQuestionsCount()
        {
            // Totals the per-survey counts. The result is 0 when there are no surveys.
            int i=0;
            foreach (Survey s in _items)
            {
                i += s.UnsavedQuestionsCount;
            }
            return i;
        }

        #endregion
    }
}
