/*
 * Answer kinds, from none through single and multiple selection lists.
 */
namespace SollaVan.Business
{
	enum AnswerType { None = 0, StringAnsw = 1, NumberAnsw = 2, LogicalAnsw = 3, SelectionListAnsw = 4, MultiSelectionListAnsw = 5 };
}
