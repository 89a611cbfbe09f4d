namespace X21534;
