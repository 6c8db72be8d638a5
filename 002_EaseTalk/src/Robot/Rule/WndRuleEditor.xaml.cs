/*
 * Edits a robot reply rule in a dialog: its meaning, question patterns, excepted questions,
 * answers, pre-answers and an optional goods condition. Each static entry point (CreateNew,
 * OpenForAdd, OpenForView, Edit) checks seller access, builds the window through one of the
 * private constructors, shows it, and acts on Result once it closes. The constructors seed the
 * entity in _ent and fill the controls. Submit validates through the view data bindings and the
 * pattern groups; FillResult then copies the controls back into _ent, saves it, and hands it back
 * as Result. The database account follows the chosen rule catalog, and the seller's last chosen
 * catalog is kept between sessions through RuleEditorParams.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ErenLib;
using ErenLib.Db.Sqlite;
using ErenLib.Extensions;
using ErenLib.Wpf;
using EaseTalkClientServerShare.Entity;
using EaseTalk.Common;
using EaseTalk.Help;
using EaseTalk.Common.Windows;
using EaseTalk.Common.Account;
using static EaseTalk.Common.QnHelper;

namespace EaseTalk.Robot.Rule
{
	/// <summary>
	/// WndRuleEditor.xaml 的交互逻辑
	/// </summary>
	public partial class WndRuleEditor : EtWindow
	{
		/// <summary>
		/// Settings stored in PersistentParams under fixed keys, each paired with an account or
		/// seller string as the second key.
		/// </summary>
		public static class RuleEditorParams
		{
			/// <summary>
			/// Reads the stored expanded flag for this database account; it is true when nothing
			/// has been saved yet.
			/// </summary>
			public static bool IsExpanded(string dbAccount)
			{
				var o = PersistentParams.GetParam2Key("E0489925-5E3D-4623-9003-0191E8CFBFC7", dbAccount, true);
				return o;
			}

			public static void SetExpanded(string dbAccount,bool isExpanded)
			{
				PersistentParams.TrySaveParam2Key("E0489925-5E3D-4623-9003-0191E8CFBFC7" , dbAccount, isExpanded);
			}
			
			/// <summary>
			/// Returns the seller's remembered catalog id. If nothing was saved, or the saved
			/// catalog can no longer be read or is marked deleted, it falls back to the catalog
			/// that ReadCatalog gives for the seller's database account.
			/// </summary>
			public static string GetLastCatalogId(string seller)
			{
				var catId = PersistentParams.GetParam2Key("324F6068-8C70-4602-B389-DB4924929F88" , seller, (string)null);
				if (catId != null)
				{
					var ruleCat = RobotRuleCatalogEntityEx.ReadRuleCatalog(catId, null);
					if (ruleCat == null || ruleCat.IsDeleted)
						catId = null;
				}
				catId = catId ?? RobotRuleCatalogEntityEx.ReadCatalog(AccountHelper.GetDbAccount(seller)).EntityId;
				return catId;
			}

			/// <summary>
			/// btnChangeRuleCatalog_Click passes the seller as the first argument, so this writes
			/// under the same key that GetLastCatalogId reads.
			/// </summary>
			public static void SetLastCatalogId(string dbAccount , string catId)
			{
				PersistentParams.TrySaveParam2Key("324F6068-8C70-4602-B389-DB4924929F88", dbAccount , catId);
			}
		}

		/// <summary>
		/// Binds the meaning and goods text boxes to properties and attaches a checker to each one;
		/// a checker returns a message text when it rejects the value. Submitable combines the base
		/// class result with the group checks.
		/// </summary>
		private class VdWndRuleEditor : ViewData
		{
			private WndRuleEditor _wnd;

			public string Meaning { get; set; }
			public string GoodsCatalog { get; set; }
			public string GoodsId { get; set; }
			public string GoodsKeys { get; set; }

			public VdWndRuleEditor(WndRuleEditor wnd)
				: base(wnd)
			{
				Meaning = "";
				_wnd = wnd;
				SetBinding(nameof(Meaning), wnd.tboxMeaning, () => _wnd.ChkMeaning(Meaning));
				SetBinding(nameof(GoodsCatalog), wnd.tboxGoodsCatalog, () => _wnd.ChkGoodsCatalog(GoodsCatalog));
				SetBinding(nameof(GoodsId), wnd.tboxGoodsId, () => _wnd.ChkGoodsId(GoodsId));
				SetBinding(nameof(GoodsKeys), wnd.tboxGoodsKey, () => _wnd.ChkGoodsKey(GoodsKeys));
			}
		}

		/// <summary>
		/// The rule being edited. FillResult writes the controls back into this same object, so
		/// callers that pass a clone leave their original untouched until they choose what to do.
		/// </summary>
		private RobotRuleEntity _ent=null;
		private VdWndRuleEditor _viewData;
		string _dbAccount;	// 当前数据库现在的dbAcconut。用户可以切换数据库，当前数据库只能修改这个。
		private void Initialize()
		{
			InitializeComponent();
			// Keeps the window 50 units shorter than the work area; a work area 1040 high gives a
			// maximum height of 990.
			this.MaxHeight = SystemParameters.WorkArea.Height - 50;
			_viewData = new VdWndRuleEditor(this);
		}

		private WndRuleEditor()
		{
			Initialize();
		}

		/// <summary>
		/// Used by CreateNew. It makes a new rule under the given catalog id, bound to the given
		/// database account. Unlike the add and existing-rule constructors, it does not make
		/// grdRuleCat visible.
		/// </summary>
		private WndRuleEditor(string parentId, string dbAccount, string seller):this()
		{
			_ent = EntityHelper.Create<RobotRuleEntity>("");
			_ent.ParentId = parentId;
			_ent.DbAccount = dbAccount;
			_dbAccount = dbAccount;	// 当前数据库和打开编辑器的时候的数据库是一致的。
			this.Seller = seller;
			groupQuestionExcepts.DbAccount = dbAccount;
			groupQuestions.DbAccount = dbAccount;
		}

		/// <summary>
		/// Used by OpenForView and Edit with a clone. The pattern groups use curDbAccount, while
		/// _ent keeps the clone's own DbAccount.
		/// </summary>
		private WndRuleEditor(RobotRuleEntity copy, string seller,string curDbAccount)
			:this()
		{
			this.Seller = seller;
			groupQuestionExcepts.DbAccount = curDbAccount;
			groupQuestions.DbAccount = curDbAccount;
			_ent = copy;
			FillByOld(copy);
		}

		/// <summary>
		/// for add
		/// </summary>
		/// <param name="meaning"></param>
		/// <param name="seller"></param>
		private WndRuleEditor(string meaning , string seller)
			:this()
		{
			// Starts in the seller's last used catalog and switches the editor to that catalog's
			// database account, so the rule and its duplicate check use the catalog's database.
			this.Seller = seller;
			_ent = EntityHelper.Create<RobotRuleEntity>("");
			this.grdRuleCat.Visibility = Visibility.Visible;
			var lastCatId = RuleEditorParams.GetLastCatalogId(seller);
			_ent.ParentId = lastCatId;
			this.tboxRuleCatalog.Text = RobotRuleCatalogEntityEx.AssemblyCatalogFullNameByTalker(lastCatId, seller , 100);
			var cat = RobotRuleCatalogEntityEx.ReadRuleCatalog(lastCatId, null);
			this.GoDbAccount(cat.DbAccount);

			// A non-blank meaning is trimmed and used both as the meaning and as the only initial
			// question pattern; "  price? " becomes "price?" in both places.
			if (!StringEx.xIsNullOrEmptyOrSpace(meaning))
			{
				meaning = meaning.Trim();
				_ent.Meaning = meaning;
				tboxMeaning.Text = meaning;
				_ent.SetQuestionPatterns(new List<string>() { meaning });
				remarkQuestions(_ent);
			}
		}

		/// <summary>
		/// Shows an existing rule with its catalog path; ent is edited in place, not cloned.
		/// </summary>
		private WndRuleEditor(RobotRuleEntity ent, string seller)
			:this()
		{
			this.Seller = seller;
			_ent = ent;
			this.grdRuleCat.Visibility = Visibility.Visible;
			var lastCatId = _ent.ParentId;
			this.tboxRuleCatalog.Text = RobotRuleCatalogEntityEx.AssemblyCatalogFullNameByTalker(lastCatId, seller , 100);
			this.groupQuestionExcepts.DbAccount = ent.DbAccount;
			this.groupQuestions.DbAccount = ent.DbAccount;
			FillByOld(ent);
		}

		/// <summary>
		/// Keeps the entity, the current account and both question groups on one database account.
		/// It is called whenever the catalog changes.
		/// </summary>
		private void GoDbAccount(string dbAccount)
		{
			_ent.DbAccount = dbAccount;
			_dbAccount = dbAccount;
			this.groupQuestionExcepts.DbAccount = dbAccount;
			this.groupQuestions.DbAccount = dbAccount;

		}

		/// <summary>
		/// Loads every section from an existing rule. Pre-answers, the goods condition and excepted
		/// questions also open their expanders when they have content; questions and answers do
		/// not.
		/// </summary>
		private void FillByOld(RobotRuleEntity copy)
		{
			this.tboxMeaning.Text = copy.Meaning;
			fillPreAnswers(copy);
			fillGoodsCondition(copy);
			remarkQuestions(copy);
			rememberQuestionExcepts(copy);
			fillAnswers(copy);
		}

		private void fillAnswers(RobotRuleEntity copy)
		{
			var answers = copy.GetAnswers();
			// A null or empty list leaves the group as it was created.
			if (answers != null && answers.Count > 0)
			{
				this.groupAnswers.Init(answers);
			}
		}

		private void rememberQuestionExcepts(RobotRuleEntity copy)
		{
			var questionExcepts = copy.GetQuestionExceptPatterns();
			if (questionExcepts != null && questionExcepts.Count > 0)
			{
				this.groupQuestionExcepts.Init(questionExcepts);
				this.expanderQuestionExcepts.IsExpanded = true;
			}
		}

		private void remarkQuestions(RobotRuleEntity copy)
		{
			var questions = copy.GetQuestionPatterns();
			if (questions != null && questions.Count > 0)
			{
				this.groupQuestions.Init(questions);
			}
		}

		private void fillGoodsCondition(RobotRuleEntity copy)
		{
			// Only a non-empty keyword CSV selects a goods mode: the matching box is filled and
			// shown, the other two are collapsed, and its radio button is checked. With an empty
			// CSV the controls keep their defaults.
			if (!string.IsNullOrEmpty(copy.ApplyToGoodsKeywordsCsv))
			{
				switch (copy.ApplyToGoodsType)
				{
					case RobotRuleEntity.ApplyToGoodsEnum.Id:
						this.tboxGoodsId.Text = copy.ApplyToGoodsKeywordsCsv;
						this.tboxGoodsId.Visibility = Visibility.Visible;
						this.tboxGoodsCatalog.Visibility = Visibility.Collapsed;
						this.tboxGoodsKey.Visibility = Visibility.Collapsed;
						this.radGoodsId.IsChecked = true;
						break;
					case RobotRuleEntity.ApplyToGoodsEnum.Catalog:
						this.tboxGoodsCatalog.Text = copy.ApplyToGoodsKeywordsCsv;
						this.tboxGoodsCatalog.Visibility = Visibility.Visible;
						this.tboxGoodsId.Visibility = Visibility.Collapsed;
						this.tboxGoodsKey.Visibility = Visibility.Collapsed;
						this.radGoodsCatalog.IsChecked = true;
						break;
					case RobotRuleEntity.ApplyToGoodsEnum.Key:
						this.tboxGoodsKey.Text = copy.ApplyToGoodsKeywordsCsv;
						this.tboxGoodsKey.Visibility = Visibility.Visible;
						this.tboxGoodsId.Visibility = Visibility.Collapsed;
						this.tboxGoodsCatalog.Visibility = Visibility.Collapsed;
						this.radGoodsKey.IsChecked = true;
						break;
					// Any other type paired with a non-empty CSV, Empty included, hits the assert
					// and leaves the goods controls unchanged.
					default:
						Util.Assert(false);
						break;
				}
				this.expanderPreCondition.IsExpanded = true;
				this.expanderGoods.IsExpanded = true;
			}
		}

		private void fillPreAnswers(RobotRuleEntity copy)
		{
			var preAnswers = copy.GetPreAnswers();
			if (preAnswers != null && preAnswers.Count > 0)
			{
				this.groupPreAnswer.Init(preAnswers);
				this.expanderPreAnswer.IsExpanded = true;
				this.expanderPreCondition.IsExpanded = true;
			}
		}

		#region 数据分析

		/// <summary>
		/// Rejects a blank meaning, and a meaning already used by another rule in the same catalog
		/// and database; on rejection, focus moves to the meaning box. hasSameOne reads _ent's
		/// current ParentId and DbAccount, so picking another catalog changes which rules count as
		/// duplicates.
		/// </summary>
		private string ChkMeaning(string old)
		{
			string result = null;
			if (string.IsNullOrWhiteSpace(old))
			{
				result = "意思不能为空。";
			}
			else if (hasSameOne(_ent, old))
			{
				result = "已经存在相同意思的规则了。相同意思的规则只能存在一个。";
			}
			if (result != null)
				this.tboxMeaning.Focus();
			return result;
		}
		private string ChkGoodsCatalog(string old)
		{
			if (this.tboxGoodsCatalog.Visibility!=Visibility.Visible || StringEx.xIsNullOrEmptyOrSpace(tboxGoodsCatalog.Text))
				return "";
			return "";
		}
		private string ChkGoodsKey(string old)
		{
			if (this.tboxGoodsKey.Visibility != Visibility.Visible || StringEx.xIsNullOrEmptyOrSpace(tboxGoodsKey.Text))
				return "";
			return "";
		}
		private string ChkGoodsId(string old)
		{
			if (this.tboxGoodsId.Visibility != Visibility.Visible|| StringEx.xIsNullOrEmptyOrSpace(tboxGoodsId.Text))
				return "";
			// Checked only while the id box is visible and non-blank. Comma-separated ids, with
			// empty entries dropped, must each be integers: "12,,34" passes, and "12,a" fails
			// naming "a".
			var ids = old.xSplitByComma(StringSplitOptions.RemoveEmptyEntries);
			foreach (var id in ids)
			{
				if (!id.xIsInteger())
					return "请填写整数ID。错误的：" + id;
			}
			return "";
		}

		/// <summary>
		/// 是否规则所在数据库的同一目录下，和待修改的规则意思相同的已经存在了。
		/// </summary>
		/// <param name="ent"></param>
		/// <param name="meaning"></param>
		/// <returns></returns>
		private bool hasSameOne(RobotRuleEntity ent, string meaning)
		{
			// Excludes ent's own EntityId, so a rule keeping its own meaning is not a duplicate.
			// Meaning is compared exactly as passed in, without trimming.
			bool result = DbHelper.GetFirstWhere<RobotRuleEntity>(ent.DbAccount,
					(ruleDb => 
						ruleDb.ParentId == ent.ParentId
						&& ruleDb.Meaning == meaning
						&& ruleDb.EntityId != ent.EntityId), true)!=null;
			return result;
		}

		#endregion
		#region 公开的创建编辑方法
		/// <summary>
		/// 创建规则。创建的新规则。只有是正确时候才算创建新规则。
		/// </summary>
		/// <param name="parentId"></param>
		/// <param name="dbAccount"></param>
		/// <param name="seller"></param>
		/// <param name="ownerWnd"></param>
		/// <param name="callback"></param>
		public static void CreateNew(string parentId, string dbAccount,string seller, Window ownerWnd, Action<RobotRuleEntity> callback)
		{
			// Without seller access the callback gets null at once. On close, a non-null Result is
			// stamped with the original dbAccount and the seller as creator, then saved. The
			// callback then receives Result, which is null after a cancel.
			if (seller.CanAccessSellerData())
			{
				var wnd = new WndRuleEditor(parentId, dbAccount, seller);
				bool needShowDesktop = !(ownerWnd is WndRobotRuleManager);
				wnd.ShowWnd(seller, ownerWnd, () =>
				{
					if (wnd.Result != null)
					{
						wnd.Result.DbAccount = dbAccount;
						wnd.Result.Creator = seller;
						DbHelper.SaveOneRecord(wnd.Result);
					}
					callback(wnd.Result);
				} , false);
			}
			else
			{
				callback(null);
			}
		}
		/// <summary>
		/// Submit sets this to the filled entity and Cancel sets it to null. The static entry
		/// points read it in their close handlers.
		/// </summary>
		public RobotRuleEntity Result { get;private set; }

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			this.Cancel();
		}

		private void Cancel()
		{
			this.Result = null;
			this.Close();
		}

		/// <summary>
		/// The window closes only after validation passes; FillResult has already saved the entity
		/// before Result is assigned.
		/// </summary>
		private void Submit()
		{
			if (this.Submitable())
			{
				this.Result = FillResult();
				this.Close();
			}
			else
			{
				cannot_submit();
			}
		}
		/// <summary>
		/// 快捷键等调用。新建的时候以意思作为第一个问法。
		/// </summary>
		/// <param name="meaning"></param>
		/// <param name="seller"></param>
		/// <param name="ownerWnd"></param>
		/// <param name="onClosed"></param>
		public static void OpenForAdd(string meaning, string seller, Window ownerWnd, Action onClosed)
		{
			// For a submitted rule, the follow-up update gets the seller's last catalog id, which
			// the catalog picker may have changed during editing. Without access nothing runs, not
			// even onClosed.
			if (seller.CanAccessSellerData())
			{
				var wnd = new WndRuleEditor(meaning ,seller);
				wnd.ShowWnd(seller, ownerWnd, () =>
				{
					var rule = wnd.Result;
					if (rule != null)
					{
						var cid = RuleEditorParams.GetLastCatalogId(seller);
						rule.UpdatePostToKingdeeOnly(cid);
					}
					if (onClosed != null)
						onClosed();
				} , false);
			}
		}
		
		/// <summary>
		/// 通用编辑。
		/// </summary>
		/// <param name="rule"></param>
		/// <param name="seller"></param>
		/// <param name="ownerWnd"></param>
		/// <param name="onClosed"></param>
		public static void OpenForView(RobotRuleEntity rule, string seller ,Window ownerWnd , Action onClosed)
		{
			if (seller.CanAccessSellerData())
			{
				// Edits a clone, so the caller's rule stays as it was. Only a submitted result
				// that IsSame finds different from the original gets the follow-up update, with a
				// MoveUnder step first when the parent ids differ.
				var copy = Util.Clone<RobotRuleEntity>(rule);
				var wnd = new WndRuleEditor(copy, seller , copy.DbAccount);
				wnd.ShowWnd(seller, ownerWnd, () =>
				{
					if (wnd.Result != null && !IsSame(rule, wnd.Result))
					{
						var result = wnd.Result;
						if (result.ParentId == rule.ParentId)
						{
							result.UpdatePostToKingdeeOnly();
						}
						else
						{
							result.MoveUnder(rule.ParentId);
							result.UpdatePostToKingdeeOnly(result.ParentId);
						}
					}
					onClosed?.Invoke();
				} , false);
			}
		}
		/// <summary>
		/// 从规则树上编辑。
		/// </summary>
		/// <param name="ent"></param>
		/// <param name="seller"></param>
		/// <param name="dbAccount"></param>
		/// <param name="ownerWnd"></param>
		/// <param name="callback"></param>
		public static void Edit(RobotRuleEntity ent, string seller,string dbAccount, Window ownerWnd , Action<RobotRuleEntity> callback)
		{
			if (seller.CanAccessSellerData())
			{
				// FillResult mutates copy, so IsSame here compares the edited clone with the
				// untouched ent. Only a changed rule is saved and passed to the callback;
				// otherwise, and without access, the callback gets null.
				var copy = Util.Clone<RobotRuleEntity>(ent);
				var wnd = new WndRuleEditor(copy , seller, dbAccount);
				wnd.ShowWnd(seller, ownerWnd, () =>
				{
					if (wnd.Result != null && !IsSame(copy, ent))
					{
						DbHelper.SaveOneRecord(wnd.Result);
						callback(wnd.Result);
					}
					else
					{
						callback(null);
					}
				} , false);
			}
			else
			{
				callback(null);
			}
		}

		/// <summary>
		/// Field-by-field equality over the stored text, enum and flag fields. ParentId is not
		/// compared.
		/// </summary>
		private static bool IsSame(RobotRuleEntity a, RobotRuleEntity b)
		{
			return !(a.AnswerPatternsJson != b.AnswerPatternsJson || 
				a.ApplyToGoodsKeywordsCsv != b.ApplyToGoodsKeywordsCsv || 
				a.ApplyToGoodsType != b.ApplyToGoodsType || 
				a.Creator != b.Creator || 
				a.DbAccount != b.DbAccount || 
				a.EntityId != b.EntityId || 
				a.IsDeleted != b.IsDeleted || 
				a.Meaning != b.Meaning || 
				a.PreAnswersJson != b.PreAnswersJson || 
				a.QuestionExceptPatternsJson != b.QuestionExceptPatternsJson || 
				a.QuestionPatternsJson != b.QuestionPatternsJson);
		}
		#endregion

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			Submit();
		}

		private void imgbtnOK_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Marks the preview press as handled so it does not route on to other handlers before
			// the dialog acts.
			e.Handled = true;
			Submit();
		}

		private void imgbtnCancel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
			Cancel();
		}

		private void btnChangeRuleCatalog_Click(object sender, RoutedEventArgs e)
		{
			// The picker starts at the seller's remembered catalog. A non-empty pick is
			// remembered, shown as a full path, set as the rule's parent, and moves the editor to
			// that catalog's database account; an empty or null pick changes nothing.
			var lastCat = RuleEditorParams.GetLastCatalogId(this.Seller);
			WndRuleCatalogSelector.Select(lastCat , this.Seller, this
				, (cid) =>
				{
					if (!string.IsNullOrEmpty(cid))
					{
						RuleEditorParams.SetLastCatalogId(this.Seller, cid);
						tboxRuleCatalog.Text = RobotRuleCatalogEntityEx.AssemblyCatalogFullNameByTalker(cid, this.Seller , 100);
						var lastCatDb = RobotRuleCatalogEntityEx.ReadRuleCatalog(cid, null);
						this._ent.ParentId = cid;
						this.GoDbAccount(lastCatDb.DbAccount);
					}
				});
		}

		#region 文字帮助
		private void btnChatHelp01_Click(object sender, RoutedEventArgs e)
		{
			HelpManager.OpenHelp(RobotHelpBook.RuleEditor_ChatHelp01);
		}

		private void btnChatHelpAll_Click(object sender, RoutedEventArgs e)
		{
		}

		#endregion

		private bool Submitable()
		{
			// The view data checks run first, and the group checks run only when those pass,
			// because && short-circuits.
			return _viewData.Submitable() && allGroupHasNoError();
		}

		
		private bool allGroupHasNoError()
		{
			return !this.groupAnswers.HasError()
				&& !this.groupQuestionExcepts.HasError()
				&& !this.groupPreAnswer.HasError()
				&& !this.groupQuestions.HasError()
				&& emptyChk(true);
		}

		private bool emptyChk(bool focusIt)
		{
			// Requires content in both the question and the answer group. Questions are checked
			// before answers, and the first empty group is alerted and focused.
			if (!this.groupQuestions.HasContent)
			{
				if (focusIt)
				{
					alert("问法不能为空", null);
					this.groupQuestions.FocusEx();
					return false;
				}
			}

			if (!this.groupAnswers.HasContent)
			{
				if (focusIt)
				{
					alert("回答措辞不能为空", null);
					this.groupAnswers.FocusEx();
					return false;
				}
			}
			return true;
		}

		private RobotRuleEntity FillResult()
		{
			// Copies every control into _ent, trims the meaning, saves it and returns the same
			// object, so Result and _ent are one instance.
			_ent.Meaning = tboxMeaning.Text.Trim();
			setApplyToGoods(_ent);
			_ent.SetQuestionPatterns(this.groupQuestions.Texts);
			_ent.SetQuestionExceptPatterns(this.groupQuestionExcepts.Texts);
			_ent.SetAnswerPatterns(this.groupAnswers.Texts);
			_ent.SetPreAnswers(this.groupPreAnswer.Texts);
			DbHelper.SaveOneRecord(_ent);
			return _ent;
		}

		private void setApplyToGoods(RobotRuleEntity ent)
		{
			// The checked radio button picks the mode, and that box's trimmed text becomes the
			// CSV. Empty text, or no checked button, gives Empty: Id with " 5,7 " stores Id and
			// "5,7", while Id with "  " stores Empty and "".
			string csv = null;
			RobotRuleEntity.ApplyToGoodsEnum atg = RobotRuleEntity.ApplyToGoodsEnum.Empty;
			if (this.radGoodsCatalog.IsChecked == true)
			{
				csv = this.tboxGoodsCatalog.Text.Trim();
				atg = RobotRuleEntity.ApplyToGoodsEnum.Catalog;
			}
			else if (this.radGoodsId.IsChecked == true)
			{
				csv = this.tboxGoodsId.Text.Trim();
				atg = RobotRuleEntity.ApplyToGoodsEnum.Id;
			}
			else if (this.radGoodsKey.IsChecked == true)
			{
				csv = this.tboxGoodsKey.Text.Trim();
				atg = RobotRuleEntity.ApplyToGoodsEnum.Key;
			}
			if (string.IsNullOrEmpty(csv))
			{
				atg = RobotRuleEntity.ApplyToGoodsEnum.Empty;
			}
			ent.ApplyToGoodsType = atg;
			ent.ApplyToGoodsKeywordsCsv = csv;
		}

		private void radGoodsCondition_Checked(object sender, RoutedEventArgs e)
		{
			// Ignored before load, since fillGoodsCondition sets the visibilities itself when it
			// checks a button during construction. After load, only the box for the checked mode
			// is shown.
			if (!this.IsLoaded)
				return;
			if (sender==this.radGoodsCatalog)
			{
				this.tboxGoodsCatalog.Visibility = Visibility.Visible;
				this.tboxGoodsId.Visibility = Visibility.Collapsed;
				this.tboxGoodsKey.Visibility = Visibility.Collapsed;
			}
			else if (sender == this.radGoodsKey)
			{
				this.tboxGoodsCatalog.Visibility = Visibility.Collapsed;
				this.tboxGoodsId.Visibility = Visibility.Collapsed;
				this.tboxGoodsKey.Visibility = Visibility.Visible;
			}
			else if (sender == this.radGoodsId)
			{
				this.tboxGoodsCatalog.Visibility = Visibility.Collapsed;
				this.tboxGoodsId.Visibility = Visibility.Visible;
				this.tboxGoodsKey.Visibility = Visibility.Collapsed;
			}
		}
	}
}
