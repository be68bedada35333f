/*
 * Declares the context contract that adds a replaceable configuration object, access to tracked
 * entity entries, and explicit loading of an entity's collection navigation to the basic context.
 */
using IDEA.CommonModels.Interfaces;

using Microsoft.EntityFrameworkCore.ChangeTracking;

using System;
using System.Collections.Generic;
using System.Linq.Expressions;


namespace IDEA.Databases.Interfaces
{
	public interface IDbContextBase : IBasicContext
	{
		IDbConfigurationManager Configuration { get; set; }

		EntityEntry<TEntity> Entry<TEntity>(TEntity entity) where TEntity : class;

		void LoadCollection<TEntity, TProperty>(TEntity entity,
			Expression<Func<TEntity, IEnumerable<TProperty>>> propertyExpression)
			where TEntity : class
			where TProperty : class;
	}
}
