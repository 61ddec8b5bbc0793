// Stand-in for the Windows Phone host: starts the app on the device.
Microsoft.Phone.Host.Device.Run(() => new DorviDor.App());
