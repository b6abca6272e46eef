/*
 * Registers TestDataPlugin with Autofac as one shared instance for the application's container.
 */
using Autofac;
using MelveVo.Plugin.Referral.ReviewRewards.Logger;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.DependencyManagement;

namespace MelveVo.Plugin.Referral.ReviewRewards
{
    public class ReviewRewardsDependencyRegistrar : IDependencyRegistrar
    {
        /// <summary>
        /// nopCommerce runs registrars sorted by Order, so this one runs after those with lower
        /// values.
        /// </summary>
        public int Order => 10;

        public void Register(ContainerBuilder builder, ITypeFinder typeFinder, NopConfig config)
        {
            builder.RegisterType<TestDataPlugin>().As<TestDataPlugin>().SingleInstance();
        }
    }
}
