namespace X88;
