namespace HidLibrary;
