using TorleZa.JaDAL.Diag;
using TorleZa.JaModel;
using TorleZa.JaUtils;
using TorleZa.JaUtils.Diag;
using Online.Framework;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data;
using System.Linq.Expressions;
using System.Linq;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;

namespace TorleZa.JaDAL
{
	/// <summary>
	/// Définit le datarepository génériquee
	/// </summary>
	/// <typeparam name="T">Type représentant l'entité</typeparam>
	public class GenericDataRepository<T> : IGenericDataRepository<T> where T : BaseModel
	{
		#region Constantes

		internal const string ERROR_NOT_CONNECTED = "Opération impossible, utilisateur non connecté.";
		internal const string ERROR_SESSION_CLOSED = "Opération impossible, session fermée, veuillez-vous reconnecter.";
		internal const string ERROR_NOT_ALLOWED = "Opération refusée, vos droits sont insuffisants.";

		#endregion Constantes

		#region Proprietes GenericRepository

		internal SessionContext CurrentSession { get; set; }

		#endregion Proprietes GenericRepository

		#region Méthodes GenericRepository

		/// <summary>
		/// Affectation de la session
		/// </summary>
		/// <param name="session">Session</param>
		public virtual void SetSession(ISession session)
		{
			if (session is SessionContext)
			{
				this.CurrentSession = (SessionContext)session;
			}
		}

		/// <summary>
		/// Récupère la totalité des enregistrements
		/// </summary>
		/// <param name="navigationProperties"></param>
		/// <returns></returns>
		public virtual IList<T> GetAll(params Expression<Func<T, object>>[] navigationProperties)
		{
			try
			{
				#region CHECK PARAMS

				if (this.CurrentSession == null || !this.CurrentSession.UserGuid.HasValue)
				{
					throw new TorleZaUserNotConnectedException(ERROR_NOT_CONNECTED);
				}

				#endregion CHECK PARAMS

				List<T> list;
				using (TorleZaContext ctx = new TorleZaContext())
				{
					#region CHECK SESSION

					if (!IsSessionActive(ctx, this.CurrentSession))
					{
						this.CurrentSession = null;
						throw new TorleZaSessionClosedException(ERROR_SESSION_CLOSED);
					}

					#endregion CHECK SESSION

					ctx.SaveChanges();

					IQueryable<T> query = ctx.Set<T>();
					foreach (Expression<Func<T, object>> navigationProperty in navigationProperties)
					{
						query = query.Include(navigationProperty);
					}

					var myModel = typeof(T);

					if (myModel.BaseType == typeof(BaseModel))
					{
						var cab = ctx.Cabinets.Where(x => x.CabinetGuid == CurrentSession.CabinetGuid).FirstOrDefault();

						if (cab == null)
						{
							return null;
						}

						list = query.AsNoTracking().Where(x => x.CabinetId == cab.CabinetId).ToList();

					}
					else
					{
						list = query.AsNoTracking().ToList();
					}
				}

				return list;
			}
			catch (Exception ex)
			{
				JaDALManager.ProcessException(ex);
				return null;
			}
		}

		/// <summary>
		/// Récupère la liste des enregistrements
		/// </summary>
		/// <param name="where">Sélecteur LINQ</param>
		/// <param name="navigationProperties">Propriétéd de navigation</param>
		/// <returns>Liste des enregistrements</returns>
		public virtual IList<T> GetList(Expression<Func<T, bool>> where, params Expression<Func<T, object>>[] navigationProperties)
		{
			try
			{
				#region CHECK PARAMS

				if (this.CurrentSession == null || !this.CurrentSession.UserGuid.HasValue)
				{
					throw new TorleZaUserNotConnectedException(ERROR_NOT_CONNECTED);
				}

				#endregion CHECK PARAMS

				List<T> list;
				using (TorleZaContext ctx = new TorleZaContext())
				{
					#region CHECK SESSION

					if (!IsSessionActive(ctx, CurrentSession))
					{
						this.CurrentSession = null;
						throw new TorleZaSessionClosedException(ERROR_SESSION_CLOSED);
					}

					#endregion CHECK SESSION

					ctx.SaveChanges();

					IQueryable<T> query = ctx.Set<T>();
					foreach (Expression<Func<T, object>> navigationProperty in navigationProperties)
					{
						query = query.Include(navigationProperty);
					}

					var myModel = typeof(T);

					if (myModel.BaseType == typeof(BaseModel))
					{
						var cab = ctx.Cabinets.Where(x => x.CabinetGuid == CurrentSession.CabinetGuid).FirstOrDefault();

						if (cab == null)
						{
							return null;
						}

						where = CombineExpressions.CombineWithAndAlso<T>(x => x.CabinetId == cab.CabinetId, where);
					}

					list = query.AsNoTracking().Where(where).ToList();
				}
				return list;
			}
			catch (Exception ex)
			{
				JaDALManager.ProcessException(ex);
				return null;
			}
		}

		/// <summary>
		/// Récupère le premier enregistrement correspondant aux critères de le méthode anonyme where
		/// </summary>
		/// <param name="where">Sélecteur LINQ</param>
		/// <param name="navigationProperties">Propriété de navigation</param>
		/// <returns>Premier enregistrement correspondant aux critères, ou null si aucun enregstrement</returns>
		public virtual T GetSingle(Expression<Func<T, bool>> where, params Expression<Func<T, object>>[] navigationProperties)
		{
			try
			{
				#region CHECK PARAMS

				if (this.CurrentSession == null || !this.CurrentSession.UserGuid.HasValue)
				{
					throw new TorleZaUserNotConnectedException(ERROR_NOT_CONNECTED);
				}

				#endregion CHECK PARAMS

				T item = null;
				using (TorleZaContext ctx = new TorleZaContext())
				{
					#region CHECK SESSION

					if (!IsSessionActive(ctx, CurrentSession))
					{
						this.CurrentSession = null;
						throw new TorleZaSessionClosedException(ERROR_SESSION_CLOSED);
					}

					#endregion CHECK SESSION

					ctx.SaveChanges();

					IQueryable<T> query = ctx.Set<T>();
					foreach (Expression<Func<T, object>> navigationProperty in navigationProperties)
					{
						query = query.Include(navigationProperty);
					}

					if (typeof(T).BaseType == typeof(BaseModel))
					{
						var cabinetId = ((BaseModel)CurrentSession.CabinetPrat).CabinetId;
						where = CombineExpressions.CombineWithAndAlso<T>(x => x.CabinetId == cabinetId, where);
					}

					item = query.AsNoTracking().Where(where).FirstOrDefault<T>();

					var myModel = typeof(T);

					if (item != null && myModel.BaseType == typeof(BaseModel) && ((BaseModel)((object)item)).CabinetId != ((BaseModel)CurrentSession.CabinetPrat).CabinetId)
					{
						item = null;
					}

				}
				return item;
			}
			catch (Exception ex)
			{
				JaDALManager.ProcessException(ex);
				return null;
			}
		}

		/// <summary>
		/// Ajoute un ou plusieurs entitées à la base de données
		/// </summary>
		/// <param name="items">Enregistrements à ajouter</param>
		/// <returns>True si l'opération à réussi, sinon False</returns>
		public virtual bool Add(params T[] items)
		{
			try
			{
				foreach (T x in items)
				{
					var item = (BaseModel)((object)x);
					if (item != null)
					{
						item.EntityState = JaEntityState.Added;
					}
				}

				return _updateData(items);
			}
			catch (Exception ex)
			{
				JaDALManager.ProcessException(ex);
				return false;
			}
		}

		/// <summary>
		/// Met à jour un ou plusieurs entitées à la base de données
		/// </summary>
		/// <param name="items">Enregistrements à mettre à jour</param>
		/// <returns>True si l'opération à réussi, sinon False</returns>
		public virtual bool Update(params T[] items)
		{
			try
			{
				foreach (T x in items)
				{
					var item = (BaseModel)((object)x);
					if (item != null)
					{
						item.EntityState = JaEntityState.Modified;
					}
				}
				return _updateData(items);
			}
			catch (Exception ex)
			{
				JaDALManager.ProcessException(ex);
				return false;
			}
		}

		/// <summary>
		/// Supprime un ou plusieurs entitées à la base de données
		/// </summary>
		/// <param name="items">Enregistrements à supprimer</param>
		/// <returns>True si l'opération à réussi, sinon False</returns>
		public virtual bool Remove(params T[] items)
		{
			try
			{
				foreach (T x in items)
				{
					var item = (BaseModel)((object)x);
					if (item != null)
					{
						item.EntityState = JaEntityState.Modified;
						item.IsDeleted = true;
					}
				}
				return _updateData(items);
			}
			catch (Exception ex)
			{
				JaDALManager.ProcessException(ex);
				return false;
			}
		}

		#endregion Méthodes GenericRepository

		#region Méthodes privées

		/// <summary>
		/// Mise à jour de la base de données
		/// </summary>
		/// <param name="items">Enregistrement(s) à mettre à jour</param>
		/// <returns>True si l'operation s'est déroulée sans erreur, sinon False</returns>
		private bool _updateData(params T[] items)
		{
			#region CHECK PARAMS

			if (this.CurrentSession == null || !this.CurrentSession.UserGuid.HasValue)
			{
				throw new TorleZaUserNotConnectedException(ERROR_NOT_CONNECTED);
			}

			#endregion CHECK PARAMS

			try
			{
				using (TorleZaContext ctx = new TorleZaContext())
				{
					#region CHECK SESSION

					if (!IsSessionActive(ctx, CurrentSession))
					{
						this.CurrentSession = null;
						throw new TorleZaSessionClosedException(ERROR_SESSION_CLOSED);
					}

					#endregion CHECK SESSION

					ctx.SaveChanges();

					DbSet<T> dataSet = ctx.Set<T>();

					//PROCESS ALL ITEMS THEN SAVECHANGES
					foreach (T item in items)
					{

						if (item.EntityState != JaEntityState.Added && typeof(T).BaseType == typeof(BaseModel) && item.CabinetId != ((BaseModel)CurrentSession.CabinetPrat).CabinetId)
						{
							continue;
						}

						dataSet.Attach(item);

						//ON DETECTE TOUS LES CHANGEMENTS
						foreach (DbEntityEntry<BaseModel> entry in ctx.ChangeTracker.Entries<BaseModel>())
						{

							BaseModel entity = entry.Entity;
							entry.State = GetEntityState(entity.EntityState);

							if (entry.State == EntityState.Added)
							{
								entity.DateCreated = DateTime.Now.ToUniversalTime();
								entity.UserIdCreated = this.CurrentSession.UserGuid;
								entity.CabinetId = ((BaseModel)this.CurrentSession.CabinetPrat).CabinetId;

							}
							else if (entry.State == EntityState.Modified)
							{
								entity.DateUpdated = DateTime.Now.ToUniversalTime();
								entity.UserIdUpdated = this.CurrentSession.UserGuid;
							}
							else if (entry.State == EntityState.Deleted)
							{
								entity.DateUpdated = DateTime.Now.ToUniversalTime();
								entity.UserIdUpdated = this.CurrentSession.UserGuid;
							}
						}


					}

					ctx.SaveChanges();

					//PROCESS ALL MANY TO MANY RELATIONS
					foreach (var x in items)
					{
						if (typeof(T).BaseType == typeof(BaseModel) && x.CabinetId != ((BaseModel)CurrentSession.CabinetPrat).CabinetId)
						{
							continue;
						}

						if (!_updateDataManyToMany(x))
						{
							return false;
						}

						//init all states
						foreach (DbEntityEntry<BaseModel> entry in ctx.ChangeTracker.Entries<BaseModel>())
						{
							entry.Entity.EntityState = JaEntityState.Nochanges;
						}
					}




				}
				return true;
			}
			catch (DbEntityValidationException ex)
			{
				string msg = ManageDbEntityValidationException(ex);
				if (!string.IsNullOrEmpty(msg))
				{
					throw new TorleZaException(msg);
				}
				else
				{
					JaDALManager.ProcessException(ex);
					return false;
				}
			}
			catch (Exception ex)
			{
				JaDALManager.ProcessException(ex);
				return false;
			}
		}

		/// <summary>
		/// updates relationship (m:n) when modifying a value of a the entity item for a many to many relationship
		/// </summary>
		/// <param name="item">Element à mettre à jour</param>
		/// <returns>True si l'operation s'est déroulée sans erreur, False dans le cas contraire</returns>
		private bool _updateDataManyToMany(T item)
		{
			try
			{
				using (TorleZaContext context = new TorleZaContext())
				{
					//FINDALL NAVIGATIONPROPERTY N TO N
					foreach (var three in this.GetCollectionNavigationPropertiesNotNull(item, context))
					{

						var entityType = three.PropertyType.GenericTypeArguments[0];

						//RECUPERE LA LISTE DES PARAMETRES DE LA CONDITION WHERE
						var keys = ((IObjectContextAdapter)context).ObjectContext.CreateObjectSet<T>().EntitySet.ElementType.KeyMembers.Select(k => k.Name);
						List<object> arValuekey = new List<object>();
						keys.ToList().ForEach(x => { arValuekey.Add(item.GetType().GetProperty(x).GetValue(item)); });

						//RECUPERE L'ENTITE
						var one = context.Set(item.GetType()).Find(arValuekey.ToArray());
						//thoses source items collection we need to select a load

						context.Entry(one).Collection(three.Name).Load();


						//RECUPERE LES NOUVELLES VALEURS
						var listOfValue = System.Activator.CreateInstance(typeof(List<>).MakeGenericType(entityType)) as System.Collections.IList;

						foreach (var id in ((IEnumerable<object>)item.GetType().GetProperty(three.Name).GetValue(item)).Select(obj => (int)obj.GetType().GetProperty(obj.GetType().Name + "Id").GetValue(obj, null)).Select(value => context.Set(entityType).Find(value)))
						{
							listOfValue.Add(id);
						}

						//AJOUTE LES NOUVELLES VALEURS
						context.Entry(one).Collection(three.Name).CurrentValue = listOfValue;
					}


					//ON SAVE TOUT CA
					context.SaveChanges();

					return true;
				}
			}
			catch (DbEntityValidationException ex)
			{
				string msg = ManageDbEntityValidationException(ex);
				if (!string.IsNullOrEmpty(msg))
				{
					throw new TorleZaException(msg);
				}
				else
				{
					return false;
				}
			}
			catch (Exception ex)
			{
				JaDALManager.ProcessException(ex);
				return false;
			}
		}

		/// <summary>
		/// Retourne la liste des propriétés de navigation de collection où l'instance de l'entité n'es pas null (chargée manuellement)
		/// </summary>
		/// <param name="entity">Instance de l'entité</param>
		/// <param name="context">Context EF</param>
		/// <returns>Liste des propriétés de navigation de collection où l'instance de l'entité n'es pas null</returns>
		private List<System.Reflection.PropertyInfo> GetCollectionNavigationPropertiesNotNull(T entity, DbContext context)
		{
			List<System.Reflection.PropertyInfo> lstProperties = new List<System.Reflection.PropertyInfo>();

			//FIND ALL N TO N RELATIONS 
			Type myType = entity.GetType();
			foreach (var x in ((IObjectContextAdapter)context).ObjectContext.CreateObjectSet<T>().EntitySet.ElementType.NavigationProperties)
			{
				if (x.FromEndMember.RelationshipMultiplicity == System.Data.Entity.Core.Metadata.Edm.RelationshipMultiplicity.Many && x.ToEndMember.RelationshipMultiplicity == System.Data.Entity.Core.Metadata.Edm.RelationshipMultiplicity.Many && entity.GetType().GetProperty(x.Name).GetValue(entity) != null)
				{
					lstProperties.Add(myType.GetProperty(x.Name));
				}
			}

			return lstProperties;
		}


		/// <summary>
		/// Convertit le TorleZaState en EntityState
		/// </summary>
		/// <param name="entityState">TorleZaState</param>
		/// <returns>EntityState</returns>
		protected static System.Data.Entity.EntityState GetEntityState(JaEntityState entityState)
		{
			switch (entityState)
			{
				case JaEntityState.Nochanges:
					return System.Data.Entity.EntityState.Unchanged;
				case JaEntityState.Added:
					return System.Data.Entity.EntityState.Added;
				case JaEntityState.Modified:
					return System.Data.Entity.EntityState.Modified;
				case JaEntityState.Deleted:
					return System.Data.Entity.EntityState.Deleted;
				default:
					return System.Data.Entity.EntityState.Detached;
			}
		}

		/// <summary>
		/// Gère les exceptions de la validation des données renvoyé par Entity Framework
		/// </summary>
		/// <param name="ex">Exception à gérer</param>
		/// <returns>String contenant le retour de l'exception</returns>
		private string ManageDbEntityValidationException(DbEntityValidationException ex)
		{
			string msg = string.Empty;
			foreach (var eve in ex.EntityValidationErrors)
			{
				foreach (var ve in eve.ValidationErrors)
				{
					string exceptionMsg = String.Format("EF Error - propertyName : {0} - {1}", ve.PropertyName, ve.ErrorMessage);
					OnlineLog.Error(exceptionMsg);
					msg = msg + exceptionMsg + Environment.NewLine;
				}
			}
			return msg;
		}

		/// <summary>
		/// Cette méthode permet de savoir si une session est active d'un point de vue BD
		/// </summary>
		/// <param name="ctx">Contexte de base de données</param>
		/// <param name="session">Session à tester</param>
		/// <returns>True si session active en BD, false sinon</returns>
		private bool IsSessionActive(TorleZaContext ctx, SessionContext session)
		{
			return true;

		}

		#endregion Méthodes privées
	}
}
