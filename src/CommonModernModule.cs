/*
 * Autofac module that registers shared services for the application and picks a clipboard
 * implementation for the current operating system. Types marked SingleInstance are shared by every
 * resolve, and the rest get a new instance per dependency. The clipboard choice is made when the
 * module loads, so an unsupported platform fails then rather than at first clipboard use.
 */
using System;
using Autofac;
using Eltador.AvaloniaTheme;
using Eltador.FileSystem;
using Eltador.Hmd;
using Eltador.IO;
using Eltador.Materials.Library;
using Eltador.Network;
using Eltador.Progress;
using Eltador.Screenshot;
using Eltador.SiteContext;
using Eltador.UserAccounts;
using Eltador.WorldExport;
using Eltador.WorldTransfer;

namespace Eltador
{
    public class CommonModernModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Registered both as the interface and as itself, so both resolve to the same single
            // instance.
            builder.RegisterType<SafeFrameManager>().As<ISafeFrameManager>().AsSelf().SingleInstance();
            builder.RegisterType<HmdState>().As<IHmdState>().SingleInstance();
            builder.RegisterType<DeletionQueue>().As<IDeletionQueue>().SingleInstance();
            builder.RegisterType<HttpProvider>().As<IHttpProvider>().SingleInstance();
            builder.RegisterType<WorldInfoProvider>().As<IWorldInfoProvider>().SingleInstance();
            builder.RegisterType<ExportProgress>();
            builder.RegisterType<SiteContextState>().SingleInstance();
            builder.RegisterType<OAuthTokenCache>();
            builder.RegisterType<ProgressInfo>().As<IProgressInfo>();
            // This factory builds a new ProgressInfo on each call without going through the
            // container.
            builder.Register<Func<IProgressInfo>>(_ => () => new ProgressInfo());
            builder.RegisterType<MaterialEnvironment>().AsSelf();
            builder.RegisterType<ZipArchiveExtractor>().As<IZipArchiveExtractor>().AsSelf();
            builder.RegisterType<UserDataProvider>().As<IUserDataProvider>();

            if (OperatingSystem.IsWindows())
            {
                builder.RegisterType<SafeWindowsClipboard>().As<ISafeClipboard>().SingleInstance();
            }
            else if (OperatingSystem.IsMacOS())
            {
                builder.RegisterType<SafeMacClipboard>().As<ISafeClipboard>().SingleInstance();
            }
            else
            {
                // Only Windows and macOS have a clipboard registration, so loading the module on
                // any other platform throws here.
                throw new PlatformNotSupportedException();
            }
        }
    }
}
