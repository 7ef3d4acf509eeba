/*
 * Keeps one process-wide instance through Create, which throws InvalidOperationException on a
 * second call. The constructor casts parent to IServiceInteractions, so a wrong type fails at once
 * with InvalidCastException. The public constructor skips the single-instance check, and
 * ServiceProvider returns the static instance, which is null until Create has run.
 */
namespace Shared
{
    using System;

    public class ClientServiceProvider : IClientServiceProvider
    {
        private IServiceInteractions Parent { get; }
        private static ClientServiceProvider Instance { get; set; }

        public static ClientServiceProvider Create(object parent)
        {
            if (Instance != null)
            {
                throw new InvalidOperationException("ClientServiceProvider already exists");
            }

            Instance = new ClientServiceProvider(parent);
            return Instance;
        }

        public ClientServiceProvider(object parent)
        {
            Parent = (IServiceInteractions)parent;
        }

        public IServiceInteractions GetParent()
        {
            return Parent;
        }

        public object ServiceProvider()
        {
            return Instance;
        }
    }
}
