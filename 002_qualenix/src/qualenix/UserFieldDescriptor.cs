/*
 * Exposes an attribute holding a user identifier as a User object, shown under a "user" caption
 * unless the field has its own label. Users are looked up through the context item's domain, or
 * through the current host of the owning connection, and found users are cached by identifier.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace qualenix
{
	public class UserFieldDescriptor : QualenixPropertyDescriptor
	{
		
	    readonly Dictionary<string, User> user_map = new Dictionary<string, User>();
	    
	    public override System.Type PropertyType
	    {
	    	get { return typeof(User); }
	    }
	    
		public override string DisplayName
		{
			get
			{
				// The fallback caption is used when there is no field or when the label just
				// repeats the field name.
				return Field != null
                    && Field.Label != Field.Name
                        ? Field.Label
                        : "Пользователь";
			}
		}
		readonly Item runContext;
		
		public UserFieldDescriptor(Item context) : base(context)
		{
			runContext = context;
		}

	    public override object GetValue(object component)
	    {
	        string result = Get(component);
			if (string.IsNullOrEmpty(result))
				return null;
			User user;
			// Only users that were found are cached, so an unknown identifier is looked up again
			// on each read.
			if (!user_map.TryGetValue(result, out user))
			{
                if (runContext.Domain != null)
				    user = runContext.Domain.GetUser(result);
                else
                {
                    var conn = runContext.Owner as Connection;
                    if (conn != null && conn.CurrentHost != null)
                        user = conn.CurrentHost.GetUser(result);
                }
                if (user != null)
					user_map.Add(result, user);
			}
			return user;
		}
	}
}
