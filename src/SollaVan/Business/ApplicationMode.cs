/*
 * Derives the application's working modes from the SQL Server Compact database: subdivisions,
 * current surveys, today's route points and loaded documents. Check runs one reused command
 * through the Database helper and overwrites every flag except PaymentsOnly, which only callers
 * set. The flags keep their last value until Check runs again.
 */
using System;
using SollaVan.Data;
using System.Collections;
using System.Data.SqlServerCe;

namespace SollaVan.Business {
	public static class ApplicationMode {
		#region constructor
        static ApplicationMode() {
		}
        #endregion

		/// <summary>
		/// Используются ли маршруты
		/// </summary>
		private static bool _useRoute;
		private static bool _usePlatByDoc;
		private static bool _paymentsOnly;
		private static bool _exactRouteExecution;
		private static bool _useSurveys;
		private static bool _surveysObligatory;
		private static bool _useSubject;

		public static bool ExactRouteExecution {
			get { return _exactRouteExecution; }
		}
		public static bool UseSubject {
			get { return _useSubject; }
		}
		public static bool UsePlatByDoc {
			get { return _usePlatByDoc; }
		}
		public static bool PaymentsOnly {
			get { return _paymentsOnly; }
			set { _paymentsOnly = value; }
		}
		public static bool UseRoute {
			get { return _useRoute; }
		}
		public static bool UseSurveys {
			get { return _useSurveys; }
		}
		public static bool SurveysObligatory {
			get { return _surveysObligatory; }
		}

		/// <summary>
		/// Must run after the database is reachable; each flag reflects the data at the moment of
		/// the call.
		/// </summary>
		public static void Check() {
			// One command object is reused for all four queries, so the @CurrentDate parameter
			// added for the survey query stays attached to the later ones.
			using (var cmd = new System.Data.SqlServerCe.SqlCeCommand()) {
				//проверяем, есть ли подразделения организации
				cmd.CommandText = "SELECT Count(Id) FROM Subject";
				// A count above zero switches on subdivision use; an empty Subject table switches
				// it off.
				if (Convert.ToInt32 (Database.ReadSingleValue (cmd)) > 0) {
					_useSubject = true;
				} else {
					_useSubject = false;
				}

				//проверяем, есть ли анкетирование
				cmd.CommandText = "SELECT Count(Id) FROM Survey s WHERE (s.DateBegin <= @CurrentDate or s.DateBegin IS NULL) AND (s.DateEnd >= @CurrentDate or s.DateEnd IS NULL)";
				// DateTime.Today is midnight, so a survey whose DateEnd is today at 00:00 still
				// counts; NULL in either bound leaves that side open.
				cmd.Parameters.AddWithValue ("@CurrentDate", DateTime.Today);
				int countSurveys = Convert.ToInt32(Database.ReadSingleValue(cmd));
				// Checked again after each data load, so surveys go off when none is current.
				if (countSurveys > 0) {
					_useSurveys = true;
				} else {
					_useSurveys = false;
				}

				// Both route flags are cleared first so that a table with no points for today
				// leaves them false.
				_useRoute = false;
                _exactRouteExecution = false;

				// Количество точек, назначенных на сегодня
                // Или общее количество точек - если день недели не задан
                cmd.CommandText = "SELECT Count(Id), Count(Nomer) FROM RoutePoint WHERE (DayOfWeek = " + Convert.ToByte(DateTime.Now.DayOfWeek).ToString() + ") OR (RoutePoint.DayOfWeek IS NULL)";

				// Считываем количество из маршрута
				ArrayList arrRoutes = Database.ReadValues(cmd, 1);
                
                // The aggregate query returns exactly one row; Count(Id) and Count(Nomer) count
                // only non-NULL values, so points without a number do not count toward exact
                // execution.
                object[] row = (object[])arrRoutes[0];

				// Заданы точки
                if ((row[0] != DBNull.Value) && Convert.ToInt32(row[0]) > 0) {
					// Route mode comes on when any point matches today's DayOfWeek, where Sunday
					// is 0 (a Wednesday gives 3), or has no day set.
					_useRoute = true;
                   
                    // Задана точность выполнения
                    if ((row[1] != DBNull.Value) && Convert.ToInt32(row[1]) > 0) {
                
                    // Exact execution needs route mode plus at least one numbered point; with 5
                    // points and 0 numbers only _useRoute becomes true.
                    _exactRouteExecution = true;     
                    }
                }
 
				// True as soon as the Document table holds at least one row.
				_usePlatByDoc = false;
				cmd.CommandText = "SELECT Count(Id) FROM Document";
				if (Convert.ToInt32(Database.ReadSingleValue(cmd)) > 0) {
					_usePlatByDoc = true;
				}
			}
		}

        /// <summary>
        /// Является ли переданное поле маршрута уникальным за исключением 0 и NULL
        /// </summary>
        /// <param name="field">Поле RoutePoint</param>
		[Obsolete("Не нужна", true)]
        private static bool IsUniqueExceptNullAndZero(string field, int countAll)
        {
            // Marked Obsolete with error=true, so any call to it fails to compile.
            using (SqlCeCommand cmd = new SqlCeCommand())
            {
                cmd.CommandText = "SELECT " +
                                        field +
                                    " FROM RoutePoint" +
                                    " WHERE" +
                                        " (" +
                                        "(DayOfWeek = " + Convert.ToByte(DateTime.Now.DayOfWeek).ToString() + ")" +
                                        " OR (RoutePoint.DayOfWeek IS NULL))" +
                                    " ORDER BY " + field;

                // Rows come back sorted by the field, so equal values sit next to each other and
                // one comparison with the previous value finds a repeat.
                ArrayList arrRoutes = Database.ReadValues(cmd, 0);

                bool ret = true;

                int currValue;
                // Starting at 0 is harmless because zeros are skipped and never compared.
                int prevValue = 0;

                foreach (object[] row in arrRoutes)
                {
                    // NULL values are skipped, like zeros.
                    if (row[0] != DBNull.Value)
                    {
                        currValue = (int)row[0];

                        //считаем, что нули не уникальны
                        if (currValue != 0)
                        {
                            // Example: values 0, 0, 2, 3, 3 give false at the second 3; 0, 2, 3
                            // give true.
                            if (currValue == prevValue)
                            {
                                ret = false;
                                break;
                            }

                            prevValue = currValue;
                        }
                    }
                }

                return ret;
            }
        }
	}
}
