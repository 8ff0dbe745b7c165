using System;
using SollaVan.Data;
using System.Data.SqlServerCe;

namespace SollaVan.Business {
	/// <summary>
	/// Base for waybills: holds the row Id, date, customer, subject and the changed flag; an Id of
	/// 0 means the row does not exist yet.
	/// </summary>
	public class Document {
		/// <summary>
		/// Id накладной в таблице Document
		/// </summary>
		/// <remarks>Если Id = 0, то накладная новая и её надо сначала создать!</remarks>
		private int _id = 0;
		protected DateTime _dateDoc = DateTime.Now;
		protected bool _loaded = true;
		protected bool _changed = false;
		/// <summary>
		/// Kept non-null so callers can read Customer without a null check before a real customer
		/// is loaded.
		/// </summary>
		protected Customer _customer = new Customer();	//не могу оставлять его null

		#region накладная в учетной системе
		/// <summary>
		/// Номер документа на КПК (NDoc), показываемый в заголовке формы
		/// </summary>
		protected int _internalNDoc = 0;
		/// <summary>
		/// номер накладной в учетной системе
		/// </summary>
		protected string _docNumber;
		#endregion

		protected decimal SummaDoc;
		protected decimal SummaDocBeforeEdit;

		public string DocNumber {
			get { return _docNumber; }
		}

		public int InternalNDoc {
			get { return _internalNDoc; }
		}

		public bool Changed {
			get { return _changed; }
		}

		public bool Loaded {
			get { return _loaded; }
		}

		public DateTime DateDoc {
			get { return _dateDoc; }
		}

		/// <summary>
		/// Archive means dated before today, so a document from yesterday is archived even if it
		/// was never exported.
		/// </summary>
		public bool IsArchive {
			get { return (_dateDoc < DateTime.Today); }
		}

		public Customer Customer {
			get { return _customer; }
			set {
				if (_customer != value) _changed = true;
				_customer = value;
			}
		}

		protected Document() { }

		protected Document(int iddoc) {
			_id = iddoc;
		}

		public int idDoc {
			get { return _id; }
		}
		protected void ClearIdDoc() {
			_id = 0;
		}
	
		protected void SetWaybillId (int Id) {
			_id = Id;
		}

		private int _idSubject;
		private string _nameSubject;

		public int IdSubject {
			get { return _idSubject; }
			set {
				// Changes are flagged only once the document counts as loaded, so filling fields
				// during a load does not mark it as edited.
				if (Loaded && _idSubject != value) _changed = true;
				_idSubject = value;
				_nameSubject = null;
			}
		}

		public string NameSubject {
			get {
				// The cached name is cleared by the IdSubject setter and looked up again on the
				// next read.
				if (_nameSubject == null) {
					_nameSubject = SubjectCollection.GetNameById(_idSubject);
				}
				return _nameSubject;
			}
		}

		public ExportStatus Export;
	}
}
