/*
 * Walks the user through every survey in a collection, one question at a time, on a Windows CE
 * form with an on-screen input panel. One of the FormSurveyLoad overloads fills surveyCollection,
 * and FormSurveyLoadBase then picks the starting survey and question. From there the Prev and Next
 * buttons and the radio-button handlers move the shared question, currentSurvey and
 * currentSurveyIndex fields, and UpdateForm redraws the screen after each move. SaveCurrentAnswer
 * turns the visible controls into an answer string, either to test that one exists or to store it.
 * On closing, the form checks whether every survey is complete, records the result in Tag, and can
 * ask the user before letting the form close.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using SollaVan.Business;

namespace SollaVan.UI
{
    /// <summary>
    /// Summary description for FormSurvey.
    /// </summary>
    public class FormSurvey : System.Windows.Forms.Form
    {
        private System.Windows.Forms.MainMenu mmSurvey;
        private System.Windows.Forms.MenuItem miClose;
        private System.Windows.Forms.Label labQuestionCaption;
        private System.Windows.Forms.TextBox tbAnswer;
        private Microsoft.WindowsCE.Forms.InputPanel sipSurvey;
        private System.Windows.Forms.RadioButton rbAnswerYes;
        private System.Windows.Forms.RadioButton rbAnswerNo;
        /// <summary>
        /// The single-choice question has five fixed radio slots, so only the first five
        /// AnswerItems of a question can be shown or chosen.
        /// </summary>
        private System.Windows.Forms.RadioButton rbAnswer1;
        private System.Windows.Forms.RadioButton rbAnswer2;
        private System.Windows.Forms.RadioButton rbAnswer3;
        /// <summary>
        /// Holds the Prev and Next buttons; sipSurvey_EnabledChanged moves it up and down so the
        /// input panel does not cover it.
        /// </summary>
        private System.Windows.Forms.Panel panelButton;
        private System.Windows.Forms.RadioButton rbAnswer5;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnPrev;
        /// <summary>
        /// The multi-choice question has five fixed check-box slots as well, so items past the
        /// fifth are never shown or saved.
        /// </summary>
        private System.Windows.Forms.CheckBox cbAnswer5;
        private System.Windows.Forms.CheckBox cbAnswer4;
        private System.Windows.Forms.CheckBox cbAnswer3;
        private System.Windows.Forms.CheckBox cbAnswer2;
        private System.Windows.Forms.CheckBox cbAnswer1;
        private System.Windows.Forms.RadioButton rbAnswer4;

        /// <summary>
        /// Menu text used when the current answer would leave the whole collection complete.
        /// </summary>
        const string cTEXTDONE = "Готово";
        /// <summary>
        /// Menu text used whenever the collection would still be incomplete, including when the
        /// current question has no answer yet.
        /// </summary>
        const string cTEXTPOSTPONE = "Отложить";

        /// <summary>
        /// Отображаемый в данный момент вопрос анкеты
        /// </summary>
        private SurveyQuestion question = null;

        /// <summary>
        /// Текущая анкета (коллекция вопросов)
        /// </summary>
        private Survey currentSurvey;

        /// <summary>
        /// Список анкет по адресу
        /// </summary>
        private SurveyCollection surveyCollection;


        /// <summary>
        /// True only while the current question is a text or number question; it tells the input
        /// panel handler whether the buttons need to be lifted.
        /// </summary>
        private bool buttonPanelIsScrollable;
        /// <summary>
        /// Records whether panelButton is currently lifted, so it is never shifted twice in the
        /// same direction.
        /// </summary>
        private bool buttonPanelMoved = false;
        /// <summary>
        /// Set in tbAnswer_KeyDown and read in the KeyPress that follows, because a KeyPress for
        /// Backspace carries a non-digit character.
        /// </summary>
        private bool nonNumberEntered;

        // local size of the InputPanel control
	    private Rectangle BoundsRect;

        // индекс текущей анкеты в коллекции
        private int currentSurveyIndex = -1;

        /// <summary>
        /// While true, the CheckedChanged, CheckStateChanged and TextChanged handlers do nothing,
        /// so that filling controls from code is not taken as user input.
        /// </summary>
        private bool suspendEvents = false;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Creates the controls only; the form shows nothing useful until one of the FormSurveyLoad
        /// overloads is called.
        /// </summary>
        public FormSurvey()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // The input panel's size is captured once here, and its Height is the distance
            // panelButton is shifted in sipSurvey_EnabledChanged.
            BoundsRect = this.sipSurvey.Bounds;
        }


        /// <summary>
        /// Builds the collection for the given address; an empty collection is rejected because
        /// FormSurveyLoadBase reads Items[0] at minimum.
        /// </summary>
        internal void FormSurveyLoad(int IdAddress)
        {
            surveyCollection = new SurveyCollection(IdAddress);

            if (surveyCollection.Items.Count == 0)
                throw new InvalidOperationException("Список анкет пуст, форма не должна открываться");

            FormSurveyLoadBase();
        }

        /// <summary>
        /// Takes a collection that has already been built; both null and empty are rejected with
        /// the same ArgumentException before any state is set.
        /// </summary>
        internal void FormSurveyLoad(SurveyCollection _surveys)
        {
            if (_surveys == null)
                throw new ArgumentException("Список анкет пуст");
            if (_surveys.Items.Count == 0)
                throw new ArgumentException("Список анкет пуст");
            surveyCollection = _surveys;

            FormSurveyLoadBase();
        }


        /// <summary>
        /// Загружает вопросы анкет и выбирает первую незавершённую анкету
        /// </summary>
        private void FormSurveyLoadBase()
        {
            // The loop relies on currentSurveyIndex still being -1 from its initialiser, so the
            // first incomplete survey is the one that is kept.
            int i = 0;
            foreach (Survey item in this.surveyCollection.Items)
            {
                // GetQuestions is called on every survey before any of them is shown, not only on
                // the one that becomes current.
                item.GetQuestions();
                // The `== -1` test keeps the earliest incomplete index; for Completed values
                // [true, false, false] the index becomes 1.
                if (!item.Completed && currentSurveyIndex == -1)
                    currentSurveyIndex = i;

                i++;
            }
            
            // если все анкеты завершены, то берем первую из списка
            if (currentSurveyIndex == -1)
            {
                // When every survey is complete, the form reopens the first survey at its first
                // question for review.
                currentSurveyIndex = 0;
                currentSurvey = this.surveyCollection.Items[currentSurveyIndex];
                question = currentSurvey.FirstQuestion();
            }
            else
            {
                currentSurvey = this.surveyCollection.Items[currentSurveyIndex];
                // An incomplete survey opens at whatever NextQuestionAdv returns, rather than at
                // FirstQuestion.
                question = currentSurvey.NextQuestionAdv();    // specific for Survey case
            }

            UpdateForm();
        }

        /// <summary>
        /// Returns the index of the first survey whose Completed is false, or -1 when all are
        /// complete; FormSurvey_Closing treats -1 as finished.
        /// </summary>
        private int GetIncompleteSurveyIndex()
        {
            int result = -1;
            for (int i=0; i<surveyCollection.Items.Count; i++)
            {
                if (!surveyCollection.Items[i].Completed)
                {
                    result = i;
                    break;
                }
            }
            return result;
        }


        #region Добавление UI
        /// <summary>
        /// Обновление контролов в соответствии с текущими настройками анкеты и вопроса
        /// </summary>
        private void UpdateForm()
        {
            // suspendEvents is raised because setting Checked and Text below fires the control
            // events. Without it, the radio handlers would call ShowNextQuestion and skip ahead
            // while the form is still being filled.
            this.SuspendLayout();
            this.suspendEvents = true;

            //---------------------            
            if (question == null)
            {
                // With no question, the navigation buttons are disabled as a group through their
                // panel.
                panelButton.Enabled = false;
            }
            else
            {
                panelButton.Enabled = true;
            }
    
            // Long survey names are cut to fit the title; a 20-character name becomes its first 14
            // characters plus "...", for 17 characters in total.
            if (currentSurvey.Name.Length > 14)
                this.Text = currentSurvey.Name.Substring(0,14) + "...";
            else
                this.Text = currentSurvey.Name;
            
            if (question == null)
            {
                labQuestionCaption.Text = string.Empty;
            }
            else if (question.QuestionLines == null)
            {
                labQuestionCaption.Text = question.QuestionText;
            }
            else
            {
                labQuestionCaption.Text = string.Empty;
                // QuestionLines is read from the last item to the first, each followed by a
                // newline, and the question's own number and text come last. For lines ["A","B"],
                // Nomer 3 and text "Q", the caption is "B\nA\n3 Q".
                for (int j = question.QuestionLines.Count; j > 0; j--)
                    labQuestionCaption.Text = labQuestionCaption.Text + question.QuestionLines[j-1] + "\n";
                labQuestionCaption.Text = labQuestionCaption.Text + question.Nomer + " " + question.QuestionText;
            }
            // Every answer control is hidden first, and then only the group that matches the
            // answer type is shown again.
            tbAnswer.Visible = false;

            // спрятать все элементы, вложенные в панель ответов
            panelYesNoVisible(false);
            panelAnswerListHide();
            panelMultiAnswerListHide();

            
            //---------------------
            // если вопрос не равен null обновить вопроса и заполнить значения контролов
            //---------------------
            if (question != null)
            {
                // AnswerType.None is not allowed for a shown question; the exception leaves the
                // method before suspendEvents is cleared.
                if (question.AnswerType == AnswerType.None)
                    throw new Exception("Не указан тип ответа. Без типа могут быть только разделы.");

                if (question.AnswerType == AnswerType.StringAnsw 
                    || question.AnswerType == AnswerType.NumberAnsw)
                {
                    tbAnswer.Visible = true;
                    // Text and number answers are restored from question.Answer without checking
                    // Saved, unlike the list types below.
                    tbAnswer.Text = question.Answer;
                }
                else
                {
                    //---------------------           
                    if (question.AnswerType == AnswerType.LogicalAnsw)
                    {
                        // Only the exact strings "yes" and "no" check a button; any other stored
                        // value leaves both unchecked.
                        if (question.Answer == "yes")
                            rbAnswerYes.Checked = true;
                        else
                            rbAnswerYes.Checked = false;

                        if (question.Answer == "no")
                            rbAnswerNo.Checked = true;
                        else
                            rbAnswerNo.Checked = false;

                        // панель с Да/Нет
                        panelYesNoVisible(true);
                    }
                    //------------------------
                    else if (question.AnswerType == AnswerType.SelectionListAnsw)
                    {
                        string answ = string.Empty;
                        // An answer that has not been saved is passed on as empty, so no radio
                        // matches and nothing is pre-selected.
                        if (question.Saved)
                            answ = question.Answer;
                        //--------------------
                        ProcessSelectPanel(answ);
                    }
                    //-------------------
                    else if (question.AnswerType == AnswerType.MultiSelectionListAnsw)
                    {
                        string answ = string.Empty;
                        // The same Saved rule applies to the multi-choice answer; an empty string
                        // checks none of the boxes.
                        if (question.Saved)
                            answ = question.Answer;
                        //--------------------
                        ProcessMultiSelectPanel(answ);
                    }
                }
                 
                // важно выполнять после выставления StringAnswer.Visible
                if (question.AnswerType == AnswerType.StringAnsw
                    || question.AnswerType == AnswerType.NumberAnsw)
                {
                    // The flag is set before sipSurvey.Enabled changes, because the EnabledChanged
                    // handler reads it to decide whether to lift the buttons.
                    this.buttonPanelIsScrollable = true;
                    sipSurvey.Enabled = true;
                }
                else
                {
                    buttonPanelIsScrollable = false;
                    sipSurvey.Enabled = false;
                }

                // This runs while suspendEvents is still true, and it checks the answer against
                // the controls just filled, so Next reflects the restored answer.
                this.ChangeNavigationButton();

                // Focus goes to the text box only for text and number questions, where it is the
                // visible input.
                if (question.AnswerType == AnswerType.StringAnsw
                    || question.AnswerType == AnswerType.NumberAnsw)
                        
                    tbAnswer.Focus();
            }
            //--------------------------------


            this.suspendEvents = false;
            // Layout resumes only after all visibility and text changes are done, so the form is
            // drawn once.
            this.ResumeLayout();
        }


        /// <summary>
        /// Обновляет состояние кнопок Назад и Вперед
        /// </summary>
        private void ChangeNavigationButton()
        {
            //--------------------
            // Порядок разделов
            //--------------------

            // если первый вопрос текущей анкеты, то сделать недоступной,
            // кроме того, если текущая анкета - первая (по индексу) в списке
            if (currentSurvey.IsFirstQuestion())
            {
                // Prev is disabled only on the first question of the first survey; on the first
                // question of a later survey it leads back to the previous survey.
                if (currentSurveyIndex == 0)
                    btnPrev.Enabled = false;
                else
                    btnPrev.Enabled = true;
            }
            else
            {
                btnPrev.Enabled = true;
            }

            //--------------------
            bool hasAnswer = SaveCurrentAnswer(true);   // true, если ответ выбран или введён
	        // At the last question of the last survey, Next stays disabled even when an answer has
	        // been given.
	        if (currentSurvey.IsLastQuestion() && currentSurveyIndex >= surveyCollection.Items.Count-1)
	        {
                btnNext.Enabled = false;
	        }
            else if (hasAnswer)
	        {
                btnNext.Enabled = true;
	        }
	        else
	        {
                btnNext.Enabled = false;
	        }
            
            //-------------------
            // Обновление кнопки меню "Закрыть"/"Отложить"
            //-------------------
            if (!hasAnswer)
            {   
	            // With no answer on screen, the menu always offers to postpone.
	            miClose.Text = cTEXTPOSTPONE;
            }
            else if (surveyCollection.Completed()
                        || (!surveyCollection.Completed() && surveyCollection.UnsavedQuestionsCount() == 1 && !question.Saved) )
	        {   
	            // This shows Done when the collection is already complete, or when exactly one
	            // unsaved question remains and it is the current one. For example, with
	            // UnsavedQuestionsCount() == 1 and question.Saved false, answering this question
	            // finishes everything.
	            miClose.Text = cTEXTDONE;              
            }
            else
	        {   
	            miClose.Text = cTEXTPOSTPONE;              
            }
        }


        #region InputPanel events
        //-------------------------
        // InputPanel events
        //-------------------------
        private void sipSurvey_EnabledChanged(object sender, System.EventArgs e)
        {
            // The state of the input panel changed. Adjust the position
		    // of the button panel accordingly.
		    if (!sipSurvey.Enabled)
		    {
			    // The Input Panel was just hidden. If the buttons
			    // are still scrolled, move them back down so they
			    // are in view when the input panel is not visible.
			    if ( buttonPanelMoved == true )
			    {
				    // Shifting down by the same Height undoes the earlier lift; with Top at 238
				    // and a Height of 80, the panel returns from 158 to 238.
				    buttonPanelMoved = false;
				    panelButton.Top += BoundsRect.Height;
			    }
		    }
		    else
		    {
			    // The input panel has just become visible. If
			    // the buttons are hidden, scroll them up so
			    // they are still in view when the input panel
			    // is enabled.
			    if ( buttonPanelIsScrollable )
			    {
				    // The lift is recorded first, so the matching move back happens only once the
				    // panel has really been moved.
				    buttonPanelMoved = true;
				    panelButton.Top -= BoundsRect.Height;
			    }
		    }
        }
        #endregion        
        #endregion


        #region StringAnswer events
        /// <summary>
        /// KeyDown fires before KeyPress for the same key, which is why the flag set here is ready
        /// when the filter runs.
        /// </summary>
        private void tbAnswer_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
	        // Record whether the backspace or delete key
	        // was pressed so that the following key press
	        // is not filtered as a non-number character
	        if (e.KeyCode == Keys.Back || e.KeyCode == Keys.Delete )
            {
		        nonNumberEntered = true;
            }
	        else
	            nonNumberEntered = false;
        }

        /// <summary>
        /// The filter reads question.AnswerType, so it depends on the text box being shown only
        /// while a question is current.
        /// </summary>
        private void tbAnswer_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // For a number answer everything but digits is dropped, including the decimal
            // separator and minus sign; a text answer in the same box takes any key.
            if (question.AnswerType == AnswerType.NumberAnsw && (!nonNumberEntered) && (("0123456789").IndexOf(e.KeyChar) == -1))
                    e.Handled = true;
        }        
        #endregion


        #region Menu items events
        /// <summary>
        /// Закрывает форму-коллекцию анкет
        /// </summary>
        private void	miClose_Click(object sender, System.EventArgs e)
        {
            // Close raises FormSurvey_Closing, which saves the answer and may cancel the close
            // after asking the user.
            this.Close();
        }   
        #endregion
        

        #region Events & Methods
        /// <summary>
        /// Скрывает и освобождает панель ввода
        /// </summary>
        private void FormSurvey_Closed(object sender, System.EventArgs e)
        {
            // The input panel is switched off before it is disposed, which also fires its
            // EnabledChanged handler and puts the buttons back.
            sipSurvey.Enabled = false;
            sipSurvey.Dispose();
        }
        #endregion


        /// <summary>
        /// Скрывает варианты ответа с единичным выбором
        /// </summary>
        private void panelAnswerListHide()
        {
            // The single-choice slots are hidden here so that a question with fewer items does not
            // show slots left over from the last question.
            rbAnswer1.Visible = false;
            rbAnswer2.Visible = false;
            rbAnswer3.Visible = false;
            rbAnswer4.Visible = false;
            rbAnswer5.Visible = false;
        }

        /// <summary>
        /// Скрывает/показывает кнопки Да И Нет
        /// </summary>
        private void panelYesNoVisible(bool _show)
        {
            // The Yes and No buttons are always shown and hidden together.
            rbAnswerYes.Visible = _show;
            rbAnswerNo.Visible = _show;
        }

        /// <summary>
        /// The check boxes start out visible in the designer, so this call in UpdateForm is what
        /// hides them for question types that do not use them.
        /// </summary>
        private void panelMultiAnswerListHide()
        {
            cbAnswer1.Visible = false;
            cbAnswer2.Visible = false;
            cbAnswer3.Visible = false;
            cbAnswer4.Visible = false;
            cbAnswer5.Visible = false;
        }

        #region Заполнение вариантов ответа
        /// <summary>
        /// Заполняет варианты ответа с единичным выбором и отмечает сохранённый ответ
        /// </summary>
        private void ProcessSelectPanel(string _answ)
        {
            // item #1
            if (this.question.AnswerItems.Count > 0)
            {
                // Slot n is filled only when the question has more than n-1 items. A slot is
                // checked when _answ equals that item's IdItem as text; for ids 7 and 12 and _answ
                // "12", only rbAnswer2 is checked.
                this.rbAnswer1.Text = this.question.AnswerItems[0].ItemText;
                this.rbAnswer1.Visible = true;
                // is answered
                if (_answ == this.question.AnswerItems[0].IdItem.ToString())
                    rbAnswer1.Checked = true;
                else
                    rbAnswer1.Checked = false;
            }
            else
                rbAnswer1.Visible = false;
            // item #2
            if (this.question.AnswerItems.Count > 1)
            {
                // Setting Checked here fires rbAnswers_CheckedChanged, which is ignored only
                // because UpdateForm has set suspendEvents.
                this.rbAnswer2.Text = this.question.AnswerItems[1].ItemText;
                this.rbAnswer2.Visible = true;
                // is answered
                if (_answ == this.question.AnswerItems[1].IdItem.ToString())
                    rbAnswer2.Checked = true;
                else
                    rbAnswer2.Checked = false;
            }
            else
                rbAnswer2.Visible = false;
            // item #3
            if (this.question.AnswerItems.Count > 2)
            {
                this.rbAnswer3.Text = this.question.AnswerItems[2].ItemText;
                this.rbAnswer3.Visible = true;
                // is answered
                if (_answ == this.question.AnswerItems[2].IdItem.ToString())
                    rbAnswer3.Checked = true;
                else
                    rbAnswer3.Checked = false;
            }
            else
                rbAnswer3.Visible = false;
            // item #4
            if (this.question.AnswerItems.Count > 3)
            {
                this.rbAnswer4.Text = this.question.AnswerItems[3].ItemText;
                this.rbAnswer4.Visible = true;
                // is answered
                if (_answ == this.question.AnswerItems[3].IdItem.ToString())
                    rbAnswer4.Checked = true;
                else
                    rbAnswer4.Checked = false;
            }
            else
                rbAnswer4.Visible = false;
            // item #5
            if (this.question.AnswerItems.Count > 4)
            {
                this.rbAnswer5.Text = this.question.AnswerItems[4].ItemText;
                this.rbAnswer5.Visible = true;
                // is answered
                if (_answ == this.question.AnswerItems[4].IdItem.ToString())
                    rbAnswer5.Checked = true;
                else
                    rbAnswer5.Checked = false;
            }
            else
                rbAnswer5.Visible = false;
        }
        //-------------
        /// <summary>
        /// Заполняет варианты ответа с множественным выбором и отмечает сохранённые ответы
        /// </summary>
        private void ProcessMultiSelectPanel(string _answ)
        {
            // The saved answer is "id," per checked item ("3,13,"); an item is checked when its
            // whole id is there, so 1 is not found in "13,".
            string answered = "," + _answ + ",";
            // item #1
            if (this.question.AnswerItems.Count > 0)
            {
                // For _answ "3,13," the wrapped string is ",3,13,,", so id 13 matches ",13," and
                // id 3 matches ",3,". An empty _answ becomes ",," and matches no id.
                this.cbAnswer1.Text = this.question.AnswerItems[0].ItemText;
                this.cbAnswer1.Visible = true;
                // is answered
                if (answered.IndexOf("," + this.question.AnswerItems[0].IdItem.ToString() + ",") == -1)
                    cbAnswer1.Checked = false;
                else
                    cbAnswer1.Checked = true;
            }
            else
                cbAnswer1.Visible = false;
            // item #2
            if (this.question.AnswerItems.Count > 1)
            {
                // Every visible box has its Checked value set explicitly, so a box checked for an
                // earlier question is cleared when its id is not in the answer.
                this.cbAnswer2.Text = this.question.AnswerItems[1].ItemText;
                this.cbAnswer2.Visible = true;
                // is answered
                if (answered.IndexOf("," + this.question.AnswerItems[1].IdItem.ToString() + ",") == -1)
                    cbAnswer2.Checked = false;
                else
                    cbAnswer2.Checked = true;
            }
            else
                cbAnswer2.Visible = false;
            // item #3
            if (this.question.AnswerItems.Count > 2)
            {
                this.cbAnswer3.Text = this.question.AnswerItems[2].ItemText;
                this.cbAnswer3.Visible = true;
                // is answered
                if (answered.IndexOf("," + this.question.AnswerItems[2].IdItem.ToString() + ",") == -1)
                    cbAnswer3.Checked = false;
                else
                    cbAnswer3.Checked = true;
            }
            else
                cbAnswer3.Visible = false;
            // item #4
            if (this.question.AnswerItems.Count > 3)
            {
                this.cbAnswer4.Text = this.question.AnswerItems[3].ItemText;
                this.cbAnswer4.Visible = true;
                // is answered
                if (answered.IndexOf("," + this.question.AnswerItems[3].IdItem.ToString() + ",") == -1)
                    cbAnswer4.Checked = false;
                else
                    cbAnswer4.Checked = true;
            }
            else
                cbAnswer4.Visible = false;
            // item #5
            if (this.question.AnswerItems.Count > 4)
            {
                this.cbAnswer5.Text = this.question.AnswerItems[4].ItemText;
                this.cbAnswer5.Visible = true;
                // is answered
                if (answered.IndexOf("," + this.question.AnswerItems[4].IdItem.ToString() + ",") == -1)
                    cbAnswer5.Checked = false;
                else
                    cbAnswer5.Checked = true;
            }
            else
                cbAnswer5.Visible = false;
        }        
        #endregion        
        

        #region RadioButtons clicks
        /// <summary>
        /// Checking Yes or No advances straight away; the button that becomes unchecked also raises
        /// this event, but it is ignored because Checked is false.
        /// </summary>
        private void rbAnswerYesNo_CheckedChanged(object sender, System.EventArgs e)
        {
	        if (this.suspendEvents)
		        return;

	        if (((RadioButton)sender).Checked)
		        this.ShowNextQuestion();
        }

        /// <summary>
        /// Choosing any single-choice item saves it and moves on at once, in the same way as
        /// Yes/No.
        /// </summary>
        private void rbAnswers_CheckedChanged(object sender, System.EventArgs e)
        {
	        if (this.suspendEvents)
		        return;

	        if (((RadioButton)sender).Checked)
	            this.ShowNextQuestion();
        }
        #endregion


        /// <summary>
        /// Going back does not need an answer; whatever is on screen, even an empty answer, is
        /// saved first so that returning to this question restores it.
        /// </summary>
        private void btnPrev_Click(object sender, System.EventArgs e)
        {
            if (currentSurvey.QuestionCount == 0)
                return;
	
	        this.SaveCurrentAnswer(false);
	
	        // Inside a survey, Prev steps back one question; at a survey's first question it opens
	        // the previous survey at its last question.
	        if (!currentSurvey.IsFirstQuestion())
		        question = currentSurvey.PrevQuestion();
	        else if (this.currentSurveyIndex > 0)
	        {
		        this.currentSurveyIndex--;
		        this.currentSurvey = this.surveyCollection.Items[currentSurveyIndex];
		        question = currentSurvey.LastQuestion();
	        }

	        // On the first question of the first survey nothing moves, but the form is still
	        // redrawn.
	        this.UpdateForm();
        }
        
        /// <summary>
        /// Кнопка Вперед - проверить наличие выбранного варианта,
        /// перейти к следующему или следующей анкете
        /// </summary>
        private void btnNext_Click(object sender, System.EventArgs e)
        {
	        // Next is enabled only when ChangeNavigationButton has found an answer on screen,
	        // which is what ShowNextQuestion depends on.
	        this.ShowNextQuestion();
        }

        /// <summary>
        /// Сохраняет ответ и переходит к следующему вопросу или следующей анкете
        /// </summary>
        private void ShowNextQuestion()
        {
            // With no question shown there is nothing to save or move past.
            if (question == null)
                return;
	
	        // Callers reach this point only with an answer present: Next is disabled otherwise,
	        // and the radio handlers act only on a checked button. An empty answer raises
	        // InvalidOperationException.
	        if (!this.SaveCurrentAnswer(false))
	            throw new InvalidOperationException();
	
	        // At the last question of a survey, the form moves to the first question of the next
	        // survey. At the very last survey the index stays, and the same question is redrawn.
	        if (currentSurvey.IsLastQuestion())
	        {
		        // переход к следующей анкете
		        if (currentSurveyIndex < this.surveyCollection.Items.Count-1)
		        {
			        currentSurveyIndex++;
			        currentSurvey = this.surveyCollection.Items[currentSurveyIndex];
			        question = currentSurvey.FirstQuestion();
		        }
		        this.UpdateForm();
	        }
	        else
	        {
		        // Inside a survey, the answer has already been saved above, so NextQuestion can
		        // move on.
		        question = currentSurvey.NextQuestion();
		        this.UpdateForm();
	        }
        }
        

        #region Сохранить выбранный ответ
        /// <summary>
        /// Сохраняет выбранный ответ в БД
        /// </summary>
        /// <param name="checkOnly">если True, то только возвращает true/false по результату сохранения, не сохраняя</param>
        /// <returns>True, если ответ выбран или введён</returns>
        private bool SaveCurrentAnswer(bool checkOnly)
        {
	        // The answer type chooses the controls to read; a type that matches no branch returns
	        // empty, which counts as no answer.
	        string answer = string.Empty;

            // Ответ (AnswerType = StringAnsw)
            if (question.AnswerType == AnswerType.StringAnsw)
                answer = tbAnswer.Text;
            // Ответ (AnswerType = NumberAnsw)
            if (question.AnswerType == AnswerType.NumberAnsw)
            {
                answer = tbAnswer.Text;
                try
                {
                    Convert.ToDouble(answer);
                }
                catch (FormatException){}
                catch (OverflowException){}
            }
	        //-----------------
            else if(question.AnswerType == AnswerType.LogicalAnsw)
            {
                // With neither Yes nor No checked, the answer stays empty.
                if (this.rbAnswerYes.Checked)
                    answer = "yes";
                else if (this.rbAnswerNo.Checked)
                    answer = "no";
            }
	        //-----------------
            else if(question.AnswerType == AnswerType.SelectionListAnsw)
            {
                // The first checked slot in order 1 to 5 gives the item's IdItem; the
                // single-choice answer is one id with no comma.
                if (this.rbAnswer1.Checked)
                    answer = question.AnswerItems[0].IdItem.ToString();
                else if(this.rbAnswer2.Checked)
                    answer = question.AnswerItems[1].IdItem.ToString();
                else if(this.rbAnswer3.Checked)
                    answer = question.AnswerItems[2].IdItem.ToString();
                else if(this.rbAnswer4.Checked)
                    answer = question.AnswerItems[3].IdItem.ToString();
                else if(this.rbAnswer5.Checked)
                    answer = question.AnswerItems[4].IdItem.ToString();
            }
            else if( question.AnswerType == AnswerType.MultiSelectionListAnsw)
            {
                // Each checked box adds "id,", so boxes 1 and 3 with ids 3 and 13 give "3,13,",
                // the format ProcessMultiSelectPanel reads back.
                if (this.cbAnswer1.Checked)
                    answer += question.AnswerItems[0].IdItem.ToString() + ",";
                if (this.cbAnswer2.Checked)
                    answer += question.AnswerItems[1].IdItem.ToString() + ",";
                if (this.cbAnswer3.Checked)
                    answer += question.AnswerItems[2].IdItem.ToString() + ",";
                if (this.cbAnswer4.Checked)
                    answer += question.AnswerItems[3].IdItem.ToString() + ",";
                if (this.cbAnswer5.Checked)
                    answer += question.AnswerItems[4].IdItem.ToString() + ",";
            }
	
            // In check-only mode nothing is stored, which lets ChangeNavigationButton test the
            // controls on every change.
            if (!checkOnly)
                currentSurvey.SaveCurrentAnswer(answer);
            
            // The return value says only whether an answer is present, whether or not it was
            // stored.
            return answer != string.Empty;
        }
        #endregion
        

        #region FormSurvey Closing event
        /// <summary>
        /// Если анкета заполнена не полностью - то выдает предупреждение
        /// </summary>
        private void FormSurvey_Closing(object sender, CancelEventArgs e)
        {
            // The current answer is saved before checking completion, so an answer to the final
            // question counts towards "all completed". With no question shown there is none.
            if (question != null)
                this.SaveCurrentAnswer(false);

            // When every survey is complete, Tag is set to true and the form closes without
            // asking.
            if (this.GetIncompleteSurveyIndex() == -1)
            {
                this.Tag = true;
                return;
            }

            // Tag is set to false before the prompt, so it stays false whether the user leaves or
            // stays; No is the default button.
            this.Tag = false;
            if ( MessageBox.Show("Анкета заполнена не полностью. Всё равно выйти?"
                , "Анкеты", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2)
                == DialogResult.No )
            {
                // Cancelling keeps the form open on the current question.
                e.Cancel = true;	// отмена выхода из анкеты
            }
        }
        #endregion
        

        #region Text/CheckStatus Changed events #1
        /// <summary>
        /// Менять визуальное состояние кнопок Вперед/Назад при вводе текста
        /// </summary>
        private void tbAnswer_TextChanged(object sender, System.EventArgs e)
        {
	        // The guard skips the Text assignment that UpdateForm makes; typing then re-evaluates
	        // Next and the menu text on each change.
	        if (this.suspendEvents)
		        return;

	        ChangeNavigationButton();
        }
        /// <summary>
        /// Менять визуальное состояние кнопок Вперед/Назад при выборе вариантов из списка
        /// </summary>
        private void cbAnswer_CheckStateChanged(object sender, System.EventArgs e)
        {
	        // Check boxes do not move the user on; they only refresh Next and the menu text, so
	        // several items can be ticked before going forward.
	        if (this.suspendEvents)
		        return;

	        ChangeNavigationButton();
        }
        #endregion

        #region Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            // The input panel is not handled here; FormSurvey_Closed disposes it.
            base.Dispose( disposing );
        }
	
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mmSurvey = new System.Windows.Forms.MainMenu();
            this.miClose = new System.Windows.Forms.MenuItem();
            this.labQuestionCaption = new System.Windows.Forms.Label();
            this.tbAnswer = new System.Windows.Forms.TextBox();
            this.sipSurvey = new Microsoft.WindowsCE.Forms.InputPanel();
            this.rbAnswerYes = new System.Windows.Forms.RadioButton();
            this.rbAnswerNo = new System.Windows.Forms.RadioButton();
            this.rbAnswer1 = new System.Windows.Forms.RadioButton();
            this.rbAnswer2 = new System.Windows.Forms.RadioButton();
            this.rbAnswer3 = new System.Windows.Forms.RadioButton();
            this.panelButton = new System.Windows.Forms.Panel();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnPrev = new System.Windows.Forms.Button();
            this.rbAnswer5 = new System.Windows.Forms.RadioButton();
            this.cbAnswer5 = new System.Windows.Forms.CheckBox();
            this.cbAnswer4 = new System.Windows.Forms.CheckBox();
            this.cbAnswer3 = new System.Windows.Forms.CheckBox();
            this.cbAnswer2 = new System.Windows.Forms.CheckBox();
            this.cbAnswer1 = new System.Windows.Forms.CheckBox();
            this.rbAnswer4 = new System.Windows.Forms.RadioButton();
            this.panelButton.SuspendLayout();
            this.SuspendLayout();
            // 
            // mmSurvey
            // 
            this.mmSurvey.MenuItems.Add(this.miClose);
            // 
            // miClose
            // 
            this.miClose.Text = "Закрыть";
            this.miClose.Click += new System.EventHandler(this.miClose_Click);
            // 
            // labQuestionCaption
            // 
            this.labQuestionCaption.Location = new System.Drawing.Point(0, 0);
            this.labQuestionCaption.Name = "labQuestionCaption";
            this.labQuestionCaption.Size = new System.Drawing.Size(240, 75);
            this.labQuestionCaption.Text = "Текст вопроса";
            // 
            // tbAnswer
            // 
            this.tbAnswer.Location = new System.Drawing.Point(5, 108);
            this.tbAnswer.Name = "tbAnswer";
            this.tbAnswer.Size = new System.Drawing.Size(231, 21);
            this.tbAnswer.TabIndex = 0;
            this.tbAnswer.Visible = false;
            this.tbAnswer.TextChanged += new System.EventHandler(this.tbAnswer_TextChanged);
            this.tbAnswer.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbAnswer_KeyDown);
            this.tbAnswer.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbAnswer_KeyPress);
            // 
            // sipSurvey
            // 
            this.sipSurvey.EnabledChanged += new System.EventHandler(this.sipSurvey_EnabledChanged);
            // 
            // rbAnswerYes
            // 
            this.rbAnswerYes.Location = new System.Drawing.Point(93, 100);
            this.rbAnswerYes.Name = "rbAnswerYes";
            this.rbAnswerYes.Size = new System.Drawing.Size(55, 20);
            this.rbAnswerYes.TabIndex = 11;
            this.rbAnswerYes.Text = "Да";
            this.rbAnswerYes.CheckedChanged += new System.EventHandler(this.rbAnswerYesNo_CheckedChanged);
            // 
            // rbAnswerNo
            // 
            this.rbAnswerNo.Location = new System.Drawing.Point(93, 126);
            this.rbAnswerNo.Name = "rbAnswerNo";
            this.rbAnswerNo.Size = new System.Drawing.Size(55, 20);
            this.rbAnswerNo.TabIndex = 12;
            this.rbAnswerNo.Text = "Нет";
            this.rbAnswerNo.CheckedChanged += new System.EventHandler(this.rbAnswerYesNo_CheckedChanged);
            // 
            // rbAnswer1
            // 
            this.rbAnswer1.Location = new System.Drawing.Point(37, 98);
            this.rbAnswer1.Name = "rbAnswer1";
            this.rbAnswer1.Size = new System.Drawing.Size(199, 20);
            this.rbAnswer1.TabIndex = 1;
            this.rbAnswer1.Text = "radioButton1";
            this.rbAnswer1.Visible = false;
            this.rbAnswer1.CheckedChanged += new System.EventHandler(this.rbAnswers_CheckedChanged);
            // 
            // rbAnswer2
            // 
            this.rbAnswer2.Location = new System.Drawing.Point(37, 124);
            this.rbAnswer2.Name = "rbAnswer2";
            this.rbAnswer2.Size = new System.Drawing.Size(199, 20);
            this.rbAnswer2.TabIndex = 2;
            this.rbAnswer2.Text = "radioButton2";
            this.rbAnswer2.Visible = false;
            this.rbAnswer2.CheckedChanged += new System.EventHandler(this.rbAnswers_CheckedChanged);
            // 
            // rbAnswer3
            // 
            this.rbAnswer3.Location = new System.Drawing.Point(37, 150);
            this.rbAnswer3.Name = "rbAnswer3";
            this.rbAnswer3.Size = new System.Drawing.Size(199, 20);
            this.rbAnswer3.TabIndex = 3;
            this.rbAnswer3.Text = "radioButton3";
            this.rbAnswer3.Visible = false;
            this.rbAnswer3.CheckedChanged += new System.EventHandler(this.rbAnswers_CheckedChanged);
            // 
            // panelButton
            // 
            this.panelButton.Controls.Add(this.btnNext);
            this.panelButton.Controls.Add(this.btnPrev);
            this.panelButton.Enabled = false;
            this.panelButton.Location = new System.Drawing.Point(0, 238);
            this.panelButton.Name = "panelButton";
            this.panelButton.Size = new System.Drawing.Size(240, 30);
            // 
            // btnNext
            // 
            this.btnNext.Location = new System.Drawing.Point(132, 5);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(104, 22);
            this.btnNext.TabIndex = 0;
            this.btnNext.Text = ">";
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // btnPrev
            // 
            this.btnPrev.Location = new System.Drawing.Point(5, 5);
            this.btnPrev.Name = "btnPrev";
            this.btnPrev.Size = new System.Drawing.Size(104, 22);
            this.btnPrev.TabIndex = 1;
            this.btnPrev.Text = "<";
            this.btnPrev.Click += new System.EventHandler(this.btnPrev_Click);
            // 
            // rbAnswer5
            // 
            this.rbAnswer5.Location = new System.Drawing.Point(37, 202);
            this.rbAnswer5.Name = "rbAnswer5";
            this.rbAnswer5.Size = new System.Drawing.Size(199, 20);
            this.rbAnswer5.TabIndex = 5;
            this.rbAnswer5.Text = "radioButton5";
            this.rbAnswer5.Visible = false;
            this.rbAnswer5.CheckedChanged += new System.EventHandler(this.rbAnswers_CheckedChanged);
            // 
            // cbAnswer5
            // 
            this.cbAnswer5.Location = new System.Drawing.Point(28, 202);
            this.cbAnswer5.Name = "cbAnswer5";
            this.cbAnswer5.Size = new System.Drawing.Size(208, 20);
            this.cbAnswer5.TabIndex = 10;
            this.cbAnswer5.Text = "checkBox5";
            this.cbAnswer5.CheckStateChanged += new System.EventHandler(this.cbAnswer_CheckStateChanged);
            // 
            // cbAnswer4
            // 
            this.cbAnswer4.Location = new System.Drawing.Point(28, 176);
            this.cbAnswer4.Name = "cbAnswer4";
            this.cbAnswer4.Size = new System.Drawing.Size(208, 20);
            this.cbAnswer4.TabIndex = 9;
            this.cbAnswer4.Text = "checkBox4";
            this.cbAnswer4.CheckStateChanged += new System.EventHandler(this.cbAnswer_CheckStateChanged);
            // 
            // cbAnswer3
            // 
            this.cbAnswer3.Location = new System.Drawing.Point(28, 150);
            this.cbAnswer3.Name = "cbAnswer3";
            this.cbAnswer3.Size = new System.Drawing.Size(208, 20);
            this.cbAnswer3.TabIndex = 8;
            this.cbAnswer3.Text = "checkBox3";
            this.cbAnswer3.CheckStateChanged += new System.EventHandler(this.cbAnswer_CheckStateChanged);
            // 
            // cbAnswer2
            // 
            this.cbAnswer2.Location = new System.Drawing.Point(28, 124);
            this.cbAnswer2.Name = "cbAnswer2";
            this.cbAnswer2.Size = new System.Drawing.Size(208, 20);
            this.cbAnswer2.TabIndex = 7;
            this.cbAnswer2.Text = "checkBox2";
            this.cbAnswer2.CheckStateChanged += new System.EventHandler(this.cbAnswer_CheckStateChanged);
            // 
            // cbAnswer1
            // 
            this.cbAnswer1.Location = new System.Drawing.Point(28, 98);
            this.cbAnswer1.Name = "cbAnswer1";
            this.cbAnswer1.Size = new System.Drawing.Size(208, 20);
            this.cbAnswer1.TabIndex = 6;
            this.cbAnswer1.Text = "checkBox1";
            this.cbAnswer1.CheckStateChanged += new System.EventHandler(this.cbAnswer_CheckStateChanged);
            // 
            // rbAnswer4
            // 
            this.rbAnswer4.Location = new System.Drawing.Point(37, 176);
            this.rbAnswer4.Name = "rbAnswer4";
            this.rbAnswer4.Size = new System.Drawing.Size(199, 20);
            this.rbAnswer4.TabIndex = 4;
            this.rbAnswer4.Text = "radioButton4";
            this.rbAnswer4.Visible = false;
            this.rbAnswer4.CheckedChanged += new System.EventHandler(this.rbAnswers_CheckedChanged);
            // 
            // FormSurvey
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.cbAnswer1);
            this.Controls.Add(this.cbAnswer2);
            this.Controls.Add(this.cbAnswer3);
            this.Controls.Add(this.cbAnswer4);
            this.Controls.Add(this.cbAnswer5);
            this.Controls.Add(this.rbAnswer1);
            this.Controls.Add(this.rbAnswer2);
            this.Controls.Add(this.rbAnswer3);
            this.Controls.Add(this.rbAnswer4);
            this.Controls.Add(this.rbAnswer5);
            this.Controls.Add(this.rbAnswerYes);
            this.Controls.Add(this.rbAnswerNo);
            this.Controls.Add(this.panelButton);
            this.Controls.Add(this.labQuestionCaption);
            this.Controls.Add(this.tbAnswer);
            this.Menu = this.mmSurvey;
            this.Name = "FormSurvey";
            this.Text = "Анкета";
            this.Closed += new System.EventHandler(this.FormSurvey_Closed);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormSurvey_Closing);
            this.panelButton.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }


}
