/*
 * Wires the hash calculator into an Autofac container. It registers the logger module, then every
 * scanned assembly type as a singleton under its interfaces. Last, it adds one comments remover
 * and content cleaner pair for each script language. Cleaners and removers are left out of the
 * scan because all removers share one interface, so a plain scan could not tell which remover a
 * given cleaner needs. Each pair is wired by hand instead.
 */
using Autofac;
using Peldera.FileHashing.FileHashesCalculator.FileCleaners;
using Peldera.FileHashing.FileHashesCalculator.FileCleaners.JavaScriptFileCleaner;
using Peldera.FileHashing.FileHashesCalculator.FileCleaners.PhpFileCleaner;
using Peldera.FileHashing.FileHashesCalculator.FileCleaners.PythonFileCleaner;
using Peldera.FileHashing.FileHashesCalculator.FileCleaners.RubyFileCleaner;
using Peldera.Logging.Autofac.Extensions;

namespace Peldera.FileHashing.FileHashesCalculator
{
    public static class ContainerBuilderExtensions
    {
        public static ContainerBuilder RegisterFileHashesCalculator(this ContainerBuilder builder)
        {
            builder.RegisterExtendedLoggerModule();

            builder
                .RegisterAssemblyTypes(typeof(AssemblyAnchor).Assembly)
                .Where(a => !a.Name.EndsWith("ContentCleaner") && !a.Name.EndsWith("CommentsRemover"))
                .AsImplementedInterfaces()
                .SingleInstance();

            builder
                .RegisterFileContentCleaner<JavaScriptFileContentCleaner, Peldera.FileHashing.FileHashesCalculator.CommentsRemover.JavaScriptCommentsRemover.JavaScriptCommentsRemover>()
                .RegisterFileContentCleaner<PhpFileContentCleaner, Peldera.FileHashing.FileHashesCalculator.CommentsRemover.PhpCommentsRemover.PhpCommentsRemover>()
                .RegisterFileContentCleaner<PythonFileContentCleaner, Peldera.FileHashing.FileHashesCalculator.CommentsRemover.PythonCommentsRemover.PythonCommentsRemover>()
                .RegisterFileContentCleaner<RubyFileContentCleaner, Peldera.FileHashing.FileHashesCalculator.CommentsRemover.RubyCommentsRemover.RubyCommentsRemover>();

            return builder;
        }

        private static ContainerBuilder RegisterFileContentCleaner<TFileContentCleaner, TCommentsRemover>(this ContainerBuilder builder)
            where TFileContentCleaner : IScriptFileContentCleaner
            where TCommentsRemover : Peldera.FileHashing.FileHashesCalculator.CommentsRemover.ICommentsRemover
        {
            // The remover is registered only as its concrete type, so no ICommentsRemover service
            // exists in the container. A remover reaches a cleaner only through the parameter
            // binding below.
            builder
                .RegisterType<TCommentsRemover>()
                .AsSelf()
                .SingleInstance();

            builder
                .RegisterType<TFileContentCleaner>()
                .WithParameter((pi, _) => pi.Name == "commentsRemover", (_, context) => context.Resolve<TCommentsRemover>())
                .AsImplementedInterfaces()
                .SingleInstance();

            return builder;
        }
    }
}
